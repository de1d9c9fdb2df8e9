/*
 * Moves the object along an endless chain of random cubic Bezier segments in the x-z plane at
 * height zero. Update advances a linear parameter by speed per second. When the parameter passes
 * 1, a new segment starts at the old end, and its start tangent comes from the old end tangent so
 * the heading carries over. Targets are random points in the square from -1 to 1. OnDrawGizmos
 * draws the current segment in the editor.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class SpiderControlOld : MonoBehaviour
{
  private float pathAlpha = 0f;
  private BezierCurve path;
  
  public float tangentStrength = 0.1f;
  public float speed = 0.1f;
  public bool smooth = false;
  
  private void Start()
  {
    StartInitialPath();
  }
  
  private void Update()
  {
    // At the default speed of 0.1, each segment takes 10 seconds whatever its length.
    pathAlpha += speed * Time.deltaTime;
    if (pathAlpha > 1f)
    {
      FollowNewPath();
    }

    float smoothStepAlpha = Mathf.SmoothStep(0f, 1f, pathAlpha);
    float sampleAlpha = pathAlpha;
    if (smooth == true)
    {
      // With smoothing on, the path is sampled at the eased value; pathAlpha itself stays linear.
      sampleAlpha = smoothStepAlpha;
    }

    Vector3 sample = path.SamplePosition(sampleAlpha);
    
    transform.position = sample;
  }
  
  private void StartInitialPath()
  {
    Vector3 origin = new Vector3(0f, 0f, 0f);
    Vector3 tangent = Vector3.zero;
    Vector3 target = FindNewTarget(origin);
    path = GeneratePath(origin, tangent, target);

    pathAlpha = 0f;
  }
  
  private void FollowNewPath()
  {
    Vector3 origin = path.c2.pos;
    // The old end tangent points back along the previous direction, so negating it gives
    // tangentStrength times that direction and the new segment leaves the way the old one arrived.
    Vector3 tangent = -path.c2.posTang;
    Vector3 target = FindNewTarget(origin);
    path = GeneratePath(origin, tangent, target);
    // Keeps the overshoot instead of resetting to zero, e.g. 1.004 becomes 0.004, so no time is
    // lost at the seam.
    pathAlpha = pathAlpha - 1f;
  }
  
  private BezierCurve GeneratePath(Vector3 origin, Vector3 tangent, Vector3 target)
  {
    Vector3 direction = target - origin;
    // Points back from the target toward the origin; with strength 0.1 and a target 1 unit away,
    // the end control point sits 0.1 short of the target.
    Vector3 targetTan = -tangentStrength * direction;

    BezierControl c1 = new BezierControl(origin, Vector3.zero, tangent, Vector3.zero);
    BezierControl c2 = new BezierControl(target, Vector3.zero, targetTan, Vector3.zero);

    return new BezierCurve(c1, c2);
  }
  
  private Vector3 FindNewTarget(Vector3 source)
  {
    float minDistance = 0.1f;
    // Each rejected sample lowers the threshold by 1 percent, so the loop accepts ever closer
    // points.
    float shrinkFactor = 0.99f;
    while (true)
    {
      Vector3 pos = RandomPosition();
      Vector3 offset = pos - source;
      float distance = offset.magnitude;
      if (distance > minDistance)
      {
        return pos;
      }
      minDistance = minDistance * shrinkFactor;
      Debug.Log("Position was too close. Min distance now: " + minDistance);
    }
  }
  
  private Vector3 RandomPosition()
  {
    float x = Random.Range(-1f, 1f);
    float z = Random.Range(-1f, 1f);
    return new Vector3(x, 0f, z);
  }
  
  private void OnDrawGizmos()
  {
    if (path == null) { return; }
    
    float steps = 100;
    
    Vector3 lastPos = path.c1.pos;
    Gizmos.color = Color.blue;
    Gizmos.DrawLine(lastPos, lastPos + path.c1.posTang);
    // Draws 99 black segments from the start point up to alpha 0.99, and the red end tangent is
    // drawn from that last sample.
    for (int i = 1; i < steps; i++)
    {
      float alpha = i / steps;
      Vector3 newPos = path.SamplePosition(alpha);
      Gizmos.color = Color.black;
      Gizmos.DrawLine(lastPos, newPos);
      lastPos = newPos;
    }
    Gizmos.color = Color.red;
    Gizmos.DrawLine(lastPos, lastPos - path.c2.posTang);
  }
  
  public class BezierControl
  {
    public Vector3 pos;
    public Vector3 rot;
    public Vector3 posTang;
    public Vector3 rotTang;

    public BezierControl(Vector3 pos, Vector3 rot, Vector3 posTang, Vector3 rotTang)
    {
      this.pos = pos;
      this.rot = rot;
      this.posTang = posTang;
      this.rotTang = rotTang;
    }
  }

  public class BezierCurve
  {
    public BezierControl c1;
    public BezierControl c2;
    
    public BezierCurve(BezierControl c1, BezierControl c2)
    {
      this.c1 = c1;
      this.c2 = c2;
    }
    
    public Vector3 SamplePosition(float alpha)
    {
      float a = alpha;
      Vector3 p1 = c1.pos;
      Vector3 p2 = c2.pos;
      Vector3 tan1 = p1 + c1.posTang;
      Vector3 tan2 = p2 + c2.posTang;
      
      // This is a cubic Bezier in Bernstein form whose inner control points are p1 plus its
      // tangent and p2 plus its tangent; the signs turn (a-1) into (1-a), so a = 0 gives p1 and a
      // = 1 gives p2.
      Vector3 result =
        p2 * Mathf.Pow(a, 3f) -
        p1 * Mathf.Pow(a - 1f, 3f) +
        tan1 * 3f * a * Mathf.Pow(a - 1f, 2f) -
        tan2 * 3f * Mathf.Pow(a, 2f) * (a - 1f);
      
      return result;
    }
    
    public Quaternion SampleRotation(float alpha)
    {
      float a = alpha;
      Vector3 p1 = c1.rot;
      Vector3 p2 = c2.rot;
      Vector3 tan1 = p1 + c1.rotTang;
      Vector3 tan2 = p2 + c2.rotTang;

      // The same cubic blend is applied to Euler angles, which are then turned into a rotation.
      Vector3 euler =
        p2 * Mathf.Pow(a, 3f) -
        p1 * Mathf.Pow(a - 1f, 3f) +
        tan1 * 3f * a * Mathf.Pow(a - 1f, 2f) -
        tan2 * 3f * Mathf.Pow(a, 2f) * (a - 1f);
      
      return Quaternion.Euler(euler);
    }
  }
}
