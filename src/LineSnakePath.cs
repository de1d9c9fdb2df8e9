using UnityEngine;

/// An acting path used to define movement paths for LivingCreatures
public class LineSnakePath:LinePath {

  /// <summary>
  /// Enabled when the walker reaches the end of this path.
  /// </summary>
  public Creature snake;
  public float speed = 1f;

}
