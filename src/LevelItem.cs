/*
 * Component that only stores a scene name as a public field.
 */
using UnityEngine;

public class LevelItem : MonoBehaviour {

	public string sceneName;
}
