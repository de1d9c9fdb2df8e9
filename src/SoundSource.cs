/*
 * Plays one AudioSource at a time from an array, either by itself after random delays or when
 * PlayAudio is called. It moves through the array in random steps and can randomise the chosen
 * source's pitch and volume.
 */
using UnityEngine;

public class SoundSource : MonoBehaviour {

   public bool ignorePlay = false;
   
   public bool cycleAutomaticly = true;
   public float initialDelay = 0;
	public float minDelay = 0;
   public float maxDelay = 1;

   public int initialIndex = 0;
   public AudioSource[] sources;

   /// <summary>
   /// A value of -1 on either bound leaves the source's own pitch unchanged; the volume bounds
   /// below follow the same rule.
   /// </summary>
   public float minPitch = -1;
   public float maxPitch = -1;

   public float minVolume = -1;
   public float maxVolume = -1;

   public int minIndexStep = 1;
   public int maxIndexStep = 1;

   /// <summary>
   /// Index of the source the next PlayAudio uses. A negative initialIndex starts it one random
   /// step past 0.
   /// </summary>
   int srcIndex;
   float delay;

   public void Start()
   {
      if(initialDelay < 0)
      {
         RewindDelay();
      }
      else
      {
         delay = initialDelay;
      }

      if(initialIndex < 0)
      {
         NextSource();
      }
      else
      {
         srcIndex = initialIndex;
      }
   }

   public void Update()
   {
      if(!cycleAutomaticly) return;

      delay -= Time.deltaTime;
      if(delay <= 0)
      {
         PlayAudio();
         RewindDelay();
      }
   }

   void RewindDelay()
   {
      // Adds rather than assigns, so time overshot past zero in this frame is taken off the next
      // wait.
      delay += Random.Range(minDelay, maxDelay);
   }

   void NextSource()
   {
      // Integer Random.Range excludes its upper bound, hence the +1 so maxIndexStep can be drawn.
      // For example, with 3 sources, index 2 plus a step of 1 wraps to 0.
      srcIndex += Random.Range(minIndexStep, maxIndexStep + 1);
      srcIndex = srcIndex % sources.Length;
   }

   public AudioSource PlayAudio()
   {
      if(ignorePlay) 
         return null;
      
      // The source is taken before the index advances, so srcIndex always points at the next
      // source to play.
      AudioSource src = sources[srcIndex];

      NextSource();

      if(minPitch != -1 && maxPitch != -1)
      {
         src.pitch = Random.Range(minPitch, maxPitch);
      }
      
      if(minVolume != -1 && maxVolume != -1)
      {
         src.volume = Random.Range(minVolume, maxVolume);
      }
      
      if(!src.enabled)
      {
         Debug.LogWarning("AudioSource disabled: " + src.gameObject.name);
      }
      src.Play();

      return src;
   }

   public static void TryPlay(SoundSource ss)
   {
      if(ss != null)
      {
         ss.PlayAudio();
      }
   }
}
