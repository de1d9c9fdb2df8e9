/*
 * Moves the object along a list of animated paths in order. Start begins the first path, and each
 * ContinuePath reparents the object under the next path and plays its animation. When that
 * animation stops, Update enables the path's snake and then waits until ContinuePath is called
 * again.
 */
using UnityEngine;

public class AnimationWalker : PlayerControl.Walker {
	public AniSnakePath[] paths;

	bool waiting = false;

	int pathIndex = -1;
	float pathAlpha = 0f;
    
	void Start () {
        ContinuePath();
	}
	
	public override bool HasMorePaths () {
		return pathIndex + 1 < paths.Length;
	}
	
	public override void PreparePath () {
	}

	public override void ContinuePath () {
		waiting = false;
		pathIndex++;
		AniSnakePath path = paths[pathIndex];
		transform.parent = path.transform;
		path.animation.Play();
    }

	void Update () {
		if (waiting)
			return;
		AniSnakePath path = paths[pathIndex];
		if (! path.animation.isPlaying) {
			ReachDestination();
		}
	}

	void ReachDestination () {
		waiting = true;
		AniSnakePath path = paths[pathIndex];
		Creature snake = path.snake;
		Debug.Log("Destination reached: " + snake);
		snake.enabled = true;
	}
}
