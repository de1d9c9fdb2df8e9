/*
 * Holds one snake's materials and sound sources; SnakeControl instantiates a copy per snake and
 * plays its sounds from that copy.
 */
using UnityEngine;

public class SnakeMedia : MonoBehaviour {	
	public Material opaqueShader;
	public Material transparentShader;
	
	public SoundSource wakeupSound;
	public AudioSource attackStartSound;
	public AudioSource attackEndSound;
	public AudioSource scareEffectSoundBite;
	public AudioSource scareEffectSoundWakeup;
	public AudioSource fightLoop;
	public AudioSource openMouth;
}
