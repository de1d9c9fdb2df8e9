/*
 * Builds a smooth path through a chain of PathControl objects linked by their next fields,
 * starting at firstNode. Compute first snapshots every node's world position and rotation, and it
 * returns early when that snapshot and the sampling settings match the last build. Otherwise it
 * makes one cubic Bezier curve between each pair of neighbouring nodes, with handles taken from
 * the surrounding nodes. It then samples the curves into LineNodes that carry segment lengths and
 * a running total. Start and OnDrawGizmos trigger Compute, and the getters return whatever the
 * last build cached (null before any build).
 */
using System.Collections.Generic;
using UnityEngine;

/// Represents a spline-path defined by BezierCurve-segments(connected nodes)
public class LinePath:MonoBehaviour {

  // Access to the nodes is given through the first one
  public PathControl firstNode;
  public bool drawGizmos = false;

  // Cached values
  private PathNode[] pathNodes;
  /// <summary>
  /// One curve per pair of neighbouring nodes, so a chain of n nodes gives n-1 curves.
  /// </summary>
  private BezierCurve[] curves;
  /// <summary>
  /// Holds 1 + curves.Length * samplesPerCurve nodes, e.g. 3 curves at 10 samples give 31.
  /// </summary>
  private LineNode[] lineNodes;

  /// <summary>
  /// When true, every gizmo draw calls Compute so editor changes show at once; the cache check
  /// still skips unchanged paths.
  /// </summary>
  public bool updateCurve = true;
  public int samplesPerCurve = 10;
  public float smoothnessFactor = 1f;
  /// <summary>
  /// smoothness and sampleRate record the settings of the last build, so IsCached can tell when the
  /// public values change.
  /// </summary>
  private float smoothness = -1f;
  private int sampleRate = -1;
  /// <summary>
  /// Stays -1 until ComputeLineNodes has run.
  /// </summary>
  private float totalLength = -1f;

  private void Start() {
    Compute();
  }

  /// Returns the precomputed LineNodes
  public LineNode[] GetLineNodes() {
    return lineNodes;
  }

  /// Returns the precomputed BezierCurves
  public BezierCurve[] GetCurves() {
    return curves;
  }

  /// Returns the precomputed totalLength of the LinePath
  public float GetTotalLength() {
    return totalLength;
  }

  /// Checks whether both arrays of PathNodes contain optically the same nodes(reference for caching)
  private bool NodesEqual(PathNode[] nodes1, PathNode[] nodes2) {
    // Arrays of different lengths differ, so adding or removing a node forces a rebuild.
    int length = nodes1.Length;
    if(length != nodes2.Length) return false;
    for(int i=0;i<length;i++) {
      PathNode n1 = nodes1[i];
      PathNode n2 = nodes2[i];
      // Exact float comparison, so any movement or turn of a node, however small, counts as a
      // change.
      if(n1.position.x != n2.position.x) return false;
      if(n1.position.y != n2.position.y) return false;
      if(n1.position.z != n2.position.z) return false;
      if(n1.rotation.x != n2.rotation.x) return false;
      if(n1.rotation.y != n2.rotation.y) return false;
      if(n1.rotation.z != n2.rotation.z) return false;
      if(n1.rotation.w != n2.rotation.w) return false;
    }
    return true;
  }

  private bool IsCached(PathNode[] nodes) {
    if(smoothnessFactor != smoothness) return false;
    if(samplesPerCurve != sampleRate) return false;
    // A null snapshot means nothing has been built yet.
    if(pathNodes == null) return false;
    if(!NodesEqual(pathNodes, nodes)) return false;
    return true;
  }

  private void Compute() {
    PathNode[] nodes = ComputePathNodes();
    if(IsCached(nodes)) return;
    Debug.Log("Recomputing LinePath");
    // The settings and snapshot are stored before building, so the next call sees them as cached.
    sampleRate = samplesPerCurve;
    smoothness = smoothnessFactor;
    pathNodes = nodes;
    // ComputeCurves reads the live chain from firstNode, and ComputeLineNodes reads the curves
    // field, so these two calls must stay in this order.
    curves = ComputeCurves();
    lineNodes = ComputeLineNodes();
    Debug.Log("LinePath Line-segments: "+lineNodes.Length);
    // totalLength is valid here because ComputeLineNodes sets it.
    Debug.Log("LinePath Length: "+totalLength);
  }
  
  /// Collects the nodes contained in the LinePath
  private PathNode[] ComputePathNodes() {
    List<PathNode> nodes = new List<PathNode>();
    // The loop ends at the first node whose next is null; a null firstNode gives an empty array.
    for(PathControl node = firstNode; node!=null; node=node.next) {
      PathNode n = new PathNode();
      n.position = node.transform.position;
      n.rotation = node.transform.rotation;
      nodes.Add(n);
    }
    return nodes.ToArray();
  }

  /// Samples the curves into line-nodes and computes the total length
  private LineNode[] ComputeLineNodes() {
    List<LineNode> lineNodes = new List<LineNode>();
    float length = 0f;

    // Initial NullNode to normalize lengths in Vector3.Lerp()
    LineNode lineNode = new LineNode();
    // Needs at least one curve; this leading node has length 0, so lengths measure the distance
    // into each segment.
    lineNode.position = curves[0].SamplePosition(0f);
    lineNode.rotation = curves[0].SampleRotation(0f);
    lineNode.length = 0f;
    lineNodes.Add(lineNode);

    Vector3 prevPos = lineNode.position;
    foreach(BezierCurve curve in curves) {
      // Sampling starts at i=1 because alpha 0 of each curve is the previous curve's end, or this
      // leading node for the first curve.
      for(int i=1;i<=samplesPerCurve;i++) {
        float alpha = (float) i/samplesPerCurve;
        LineNode n = new LineNode();
        n.position = curve.SamplePosition(alpha);
        n.rotation = curve.SampleRotation(alpha);
        // A straight chord from the previous sample, so totalLength slightly underestimates the
        // true arc length.
        n.length = (n.position-prevPos).magnitude;
        lineNodes.Add(n);
        length += n.length;
        prevPos = n.position;
      }
    }
    totalLength = length;

    return lineNodes.ToArray();
  }

  /// Creates varied bezier-control-handles from pathNodes
  public Vector3 ComputePosOutTangent(PathControl prev, PathControl curr, PathControl next) {
    Vector3 p0 = prev.transform.position;
    Vector3 p1 = curr.transform.position;
    Vector3 p2 = next.transform.position;

    // The handle is half the way from the current node toward the midpoint of the extended
    // previous step and the midpoint to the next node; e.g. nodes at x=0, 2, 4 give p=3, n=3,
    // middle=3 and a tangent of (1,0,0).
    Vector3 p = p1 + (p1-p0)/2f;
    Vector3 n = (p1+p2)/2f;
    Vector3 middle = (p+n)/2f;
    return middle-p1;
  }

  /// Creates varied bezier-control-handles from pathNodes
  public Vector3 ComputeRotOutTangent(PathControl prev, PathControl curr, PathControl next) {
    // Works on Euler angles axis by axis, so each axis is smoothed on its own.
    Vector3 p0 = prev.transform.rotation.eulerAngles;
    Vector3 p1 = curr.transform.rotation.eulerAngles;
    Vector3 p2 = next.transform.rotation.eulerAngles;

    Vector3 result = new Vector3();
    result.x = AngleTangent(p0.x, p1.x, p2.x);
    result.y = AngleTangent(p0.y, p1.y, p2.y);
    result.z = AngleTangent(p0.z, p1.z, p2.z);
    return result;
  }

  /// Calculates a simple angle-difference tangent
  public float AngleTangent(float p, float c, float n) {
    // Half the signed step into and out of the current angle, averaged the short way; e.g. 350,
    // 10, 30 gives 10 and 10, so 10.
    float p1 = Mathf.DeltaAngle(p, c) / 2f;
    float p2 = Mathf.DeltaAngle(c, n) / 2f;
    return Mathf.LerpAngle(p1, p2, 0.5f);
  }

  /// Generates the set of Bezier-curve-segments for the whole curve
  private BezierCurve[] ComputeCurves() {
    List<BezierCurve> curves = new List<BezierCurve>();
    // Requires firstNode and its next to exist, since curr.next is read without a check.
    PathControl prev = firstNode;
    PathControl curr = prev.next;
    PathControl next = curr.next;
    Vector3 zeroPosTang = new Vector3(0f,0f,0f);
    Vector3 zeroRotTang = new Vector3(0f,0f,0f);
    Vector3 posTang1 = zeroPosTang;
    Vector3 rotTang1 = zeroRotTang;
    // Each pass builds the curve from prev to curr, using the tangent at curr computed from its
    // two neighbours.
    while(next!=null) {
      float smooth = smoothnessFactor;
      Vector3 posTang2 = smooth*ComputePosOutTangent(prev, curr, next);
      Vector3 rotTang2 = smooth*ComputeRotOutTangent(prev, curr, next);
      BezierControl c1 = new BezierControl(prev, posTang1, rotTang1);
      // The incoming handle is the negated outgoing tangent, so both handles at a node are
      // collinear and the joint is smooth.
      BezierControl c2 = new BezierControl(curr, -posTang2, -rotTang2);
      curves.Add(new BezierCurve(c1, c2));
      prev = curr;
      curr = next;
      next = next.next;
      // This curve's end tangent becomes the start tangent of the next curve.
      posTang1 = posTang2;
      rotTang1 = rotTang2;
    }
    // Add last curve
    BezierControl cf1 = new BezierControl(prev, posTang1, rotTang1);
    BezierControl cf2 = new BezierControl(curr, zeroPosTang, zeroRotTang);
    curves.Add(new BezierCurve(cf1, cf2));

    return curves.ToArray();
  }
  
  private void OnDrawGizmos() {
    if(!drawGizmos) return;
    if(updateCurve || lineNodes==null) Compute();
    Gizmos.color = Color.black;
    for(int i=0;i<lineNodes.Length-1;i++) {
      Vector3 c = lineNodes[i].position;
      Vector3 n = lineNodes[i+1].position;
      Quaternion rot = lineNodes[i].rotation;
      Gizmos.DrawLine(c,n);
      // Each rotation tick is a fifth of the average curve length.
      float len = totalLength / (curves.Length*5);
      Vector3 len3 = Vector3.forward * len;
      Gizmos.DrawLine(c,c+rot*len3);
    }

    foreach(BezierCurve c in curves) {
      Vector3 p0 = c.SamplePosition(0);
      Vector3 p3 = c.SamplePosition(1);
      Vector3 p1 = p0 + c.c1.posTang;
      Vector3 p2 = p3 + c.c2.posTang;
      Gizmos.color = Color.red;
      Gizmos.DrawLine(p0,p1);
      Gizmos.color = Color.blue;
      Gizmos.DrawLine(p2,p3);

      // Draws the start rotation's Euler angles as a vector scaled by 1/36, then the rotation
      // tangent at the same scale in green.
      Vector3 startr = p0 + c.SampleRotation(0).eulerAngles/36f;
      Gizmos.color = Color.black;
      Gizmos.DrawLine(p0, startr);
      Gizmos.color = Color.green;
      Gizmos.DrawLine(startr, startr + c.c1.rotTang/36f);
    }
  }

  /// Helper class used to store BezierCurve-control-nodes
  public class BezierControl {
    public Vector3 pos;
    public Vector3 rot;
    public Vector3 posTang;
    public Vector3 rotTang;
    public BezierControl(PathControl node, Vector3 posTang, Vector3 rotTang):
        this(node.transform.position, node.transform.rotation.eulerAngles, posTang, rotTang) {}
    /// <summary>
    /// rot and rotTang are Euler angles in degrees, not quaternions.
    /// </summary>
    public BezierControl(Vector3 pos, Vector3 rot, Vector3 posTang, Vector3 rotTang) {
      this.pos = pos;
      this.rot = rot;
      this.posTang = posTang;
      this.rotTang = rotTang;
    }
  }

  /// Represents a Bezier-curve-segment
  public class BezierCurve {
    public BezierControl c1;
    public BezierControl c2;
    public BezierCurve(BezierControl c1, BezierControl c2) {
      this.c1 = c1;
      this.c2 = c2;
    }
    /// Samples a position alongside the Bezier-curve with alpha=[0,1]
    public Vector3 SamplePosition(float alpha) {
      float t = alpha;
      Vector3 p0 = c1.pos;
      Vector3 p3 = c2.pos;
      Vector3 p1 = p0 + c1.posTang;
      Vector3 p2 = p3 + c2.posTang;
      // The cubic Bernstein form, with signs flipped through (t-1), so t=0 yields p0 and t=1
      // yields p3.
      Vector3 pos = p3*Mathf.Pow(t,3)-p0*Mathf.Pow(t-1,3)
                  +p1*3*t*Mathf.Pow(t-1,2)-p2*3*Mathf.Pow(t,2)*(t-1);
      return pos;
    }
    /// Samples a rotation alongside the Bezier-curve with alpha=[0,1]
    public Quaternion SampleRotation(float alpha) {
      float t = alpha;
      Vector3 p0 = c1.rot;
      // The end angles are taken the short way from the start, e.g. 350 to 10 as 350 to 370.
      Vector3 p3 = p0 + new Vector3(Mathf.DeltaAngle(p0.x, c2.rot.x), Mathf.DeltaAngle(p0.y, c2.rot.y),
                                    Mathf.DeltaAngle(p0.z, c2.rot.z));
      Vector3 p1 = p0 + c1.rotTang;
      Vector3 p2 = p3 + c2.rotTang;
      // The angles are blended as plain numbers and converted only at the end.
      Vector3 rot = p3*Mathf.Pow(t,3)-p0*Mathf.Pow(t-1,3)
                  +p1*3*t*Mathf.Pow(t-1,2)-p2*3*Mathf.Pow(t,2)*(t-1);
      return Quaternion.Euler(rot);
    }
  }

  /// Simple Vector-containing structure used to represent (weigthed) commutated nodes
  public struct LineNode {
    public Vector3 position;
    public Quaternion rotation;
    /// <summary>
    /// Distance from the previous LineNode, 0 for the first.
    /// </summary>
    public float length;
  }

  /// Struct containing pure path-data, used for caching
  private struct PathNode {
    /// <summary>
    /// Holds plain values, so the snapshot can be compared later without touching the transforms.
    /// </summary>
    public Vector3 position;
    public Quaternion rotation;
  }
}
