/*
 * Places a creature at one point on the player's route and spawns it. When no creature is
 * assigned, one is picked at random from prefabs and parented to the event, with different
 * placement for spiders and snakes. Remove fades the creature away.
 */
using UnityEngine;

public class SnakeEvent : MonoBehaviour {
	
	public Creature[] prefabs;
	public Creature snake;
	
	public float location;
	public SnakeEvent[] snakeLinks;
	public SnakeEvent[] spiderLinks;
	
	public bool hangPos = false;
	public bool isSpiderEvent = false;
	
	public void Spawn (){
		if (snake == null) {
			// The integer overload excludes the upper bound, so every index into prefabs can be
			// chosen.
			int prefabId = Random.Range(0,prefabs.Length);
			snake = Object.Instantiate(prefabs[prefabId]);
			
			if(!isSpiderEvent){
				
				Vector3 pPlane = new Vector3(0, 0, 0);
				pPlane.y = 0.00107336f;
				
				Vector3 pPath = new Vector3(0, 0, 0.034f);
				
				Vector3 p = -pPlane - pPath;
				
				Quaternion r = Quaternion.identity;
				
				// Snakes keep the prefab's own scale after parenting, while spiders are reset to
				// unit scale.
				Vector3 scale = snake.transform.localScale;
				
				snake.transform.parent = transform;
				snake.transform.localPosition = p;
				snake.transform.localRotation = r;
				snake.transform.localScale = scale;
			}else{
				snake.transform.parent = transform;
				snake.transform.localPosition = new Vector3(0,0,0);
				snake.transform.localRotation = Quaternion.identity;
				snake.transform.localScale = new Vector3(1,1,1);
			}

			
			

		}
		snake.Spawn();
	}
	public void Remove(){
		if(snake != null){
			Debug.Log("Removing creature: "+snake);
			// With prefabs, the creature is faded with true and the reference cleared so the next
			// Spawn creates a new one; a preassigned creature is faded with false and kept for
			// reuse.
			if(prefabs.Length > 0){
				snake.FadeAway(true);
				snake = null;
			}else{
				snake.FadeAway(false);
			}
				
		} else {
			Debug.LogWarning("Can't destroy non-existent creature.");
		}
	}
}
