/*
 * Plays its own animation at a configured normalized speed and passes a Wakeup message on to its
 * snake.
 */
using UnityEngine;

[RequireComponent(typeof(Animation))]

public class AniSnakePath : MonoBehaviour {
	
	public Creature snake;
	public float speed;

	void Start () {
		string name = animation.clip.name;
		animation[name].normalizedSpeed = speed;
	}

    //Message receiver
    void Wakeup()
    {
        print("!!!wakeup!!!!");
        snake.Wakeup();
    }
}
