/*
 * Moves this object along a series of LineSnakePaths, one at a time. Start calls ContinuePath,
 * which moves pathIndex from -1 to 0. Each Update advances pathAlpha from 0 toward 1 at the path's
 * speed, and the chosen mode turns that value into a point on the path. At the end of a path the
 * walker waits and enables that path's creature, and another ContinuePath call moves it on to the
 * next path.
 */
using UnityEngine;

public class LinePathWalker:PlayerControl.Walker {

  /// <summary>
  /// Curve gives each Bezier curve an equal share of pathAlpha, and Line gives each sampled segment
  /// an equal share, whatever their lengths.
  /// </summary>
  public enum Mode {Curve, Line};
  public Mode walkMode;
  public LineSnakePath[] paths;
  private float pathAlpha;
  private float pathTime;
  public bool waiting = false;
  private int pathIndex = -1;

  private void Start() {
    ContinuePath();
  }

  public override void PreparePath() {
  }

  /// <summary>
  /// True while an index after the current one exists, e.g. index 1 with 3 paths.
  /// </summary>
  public override bool HasMorePaths() {
    return pathIndex+1 < paths.Length;
  }

  private void Update() {
    if(waiting) return;

    LineSnakePath path = paths[pathIndex];
    float pathLen = path.GetTotalLength();
    // Dividing by total length makes a full walk take length/speed seconds; e.g. length 20 at
    // speed 2 adds 0.1 per second and finishes after 10 s.
    float speed = path.speed / pathLen;
    pathAlpha += Time.deltaTime*speed;
    pathTime += Time.deltaTime;

    if(walkMode == Mode.Curve) WalkCurves();
    if(walkMode == Mode.Line) WalkLines();
  }

  private void WalkCurves() {
    LineSnakePath path = paths[pathIndex];
    LinePath.BezierCurve[] curves = path.GetCurves();
    // For example, 4 curves at pathAlpha 0.6 give totalAlpha 2.4, which means curve 2 at 0.4.
    float totalAlpha = curves.Length * pathAlpha;
    int curveIndex = (int) Mathf.Floor(totalAlpha);
    float curveAlpha = totalAlpha%1;
    // Past the last curve, the walker snaps to its exact end before arriving.
    if(curveIndex >= curves.Length) {
      LinePath.BezierCurve curve = curves[curves.Length-1];
      transform.position = curve.SamplePosition(1);
      transform.rotation = curve.SampleRotation(1);
      ReachDestination(path);
    } else {
      LinePath.BezierCurve curve = curves[curveIndex];
      transform.position = curve.SamplePosition(curveAlpha);
      transform.rotation = curve.SampleRotation(curveAlpha);
    }
  }

  private void WalkLines() {
    LineSnakePath path = paths[pathIndex];
    LinePath.LineNode[] nodes = path.GetLineNodes();
    int length = nodes.Length;
    // Scaled by length-1, the index of the last node, so the walk ends when pathAlpha reaches 1.
    float totalAlpha = (length-1) * pathAlpha;
    int nodeIndex = (int) Mathf.Floor(totalAlpha);
    float nodeAlpha = totalAlpha % 1;
    if(nodeIndex >= nodes.Length-1) {
      LinePath.LineNode node = nodes[nodes.Length-1];
      transform.position = node.position;
      transform.rotation = node.rotation;
      ReachDestination(path);
    } else {
      LinePath.LineNode node1 = nodes[nodeIndex];
      LinePath.LineNode node2 = nodes[nodeIndex+1];
      transform.position = Vector3.Lerp(node1.position, node2.position, nodeAlpha);
      transform.rotation = Quaternion.Slerp(node1.rotation, node2.rotation, nodeAlpha);
    }
  }

  private void ReachDestination(LineSnakePath currPath) {
    Creature snake = currPath.snake;
    Debug.Log("Destination reached(" + pathTime + "): " + snake);
    // Setting waiting stops Update, so arrival fires only once per path.
    waiting = true;
    snake.enabled = true;
  }

  public override void ContinuePath() {
    waiting = false;
    // Moving to the next index and zeroing progress restarts the walk on that path.
    ++pathIndex;
    pathAlpha = 0f;
    pathTime = 0f;
  }

  private void Interpol(Vector3 pos1, Quaternion rot1, Vector3 pos2, Quaternion rot2, float alpha) {
    Transform tr = transform;
    tr.position = Vector3.Lerp(pos1, pos2, alpha);
    tr.rotation = Quaternion.Slerp(rot1, rot2, alpha);
  }
}
