using UnityEngine;

// A single node of the LinePath-spline

public class PathControl:MonoBehaviour {

  /// <summary>
  /// Null marks the last node of the chain.
  /// </summary>
  public PathControl next;

  public void OnDrawGizmosSelected() {
    if(next==null) return;
    Gizmos.DrawLine(transform.position, next.transform.position);
  }
}
