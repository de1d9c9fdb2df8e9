/*
 * Holds the materials whose shaders SpiderControl copies onto renderers, plus the fight, wake-up
 * and scare audio it plays.
 */
using UnityEngine;

public class SpiderMedia : MonoBehaviour
{
	public Material opaqueSpiderShader = null;
	public Material transparentSpiderShader = null;
	
	public Material opaqueTreeShader = null;
	public Material transparentTreeShader = null;

	public Material opaqueWebShader = null;
	public Material transparentWebShader = null;
	
	public AudioSource fightLoop = null;
	public SoundSource wakeupSound = null;
	public AudioSource scareEffectSoundWakeup = null;
}
