// Stand-in for the Unity engine: Animation with its states, and AudioSource. Clips have lengths and their
// states advance with Time; no pose is computed and no sound is made (plays are recorded).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }
	public enum AnimationBlendMode { Blend, Additive }

	public class AnimationClip : Object
	{
		public float length { get; set; } = 1;
		public WrapMode wrapMode { get; set; }
	}

	public class AnimationState
	{
		internal AnimationClip clipValue;
		internal float fadeTarget = -1, fadeSpeed;
		public string name { get; internal set; }
		public AnimationClip clip { get { return clipValue; } }
		public bool enabled { get; set; }
		public float time { get; set; }
		public float speed { get; set; } = 1;
		public float weight { get; set; }
		public int layer { get; set; }
		public WrapMode wrapMode { get; set; }
		public AnimationBlendMode blendMode { get; set; }
		public float length { get { return clipValue.length; } }
		public float normalizedTime { get { return length == 0 ? 0 : time / length; } set { time = value * length; } }
		public float normalizedSpeed { get { return length == 0 ? 0 : speed / length; } set { speed = value * length; } }
		public static implicit operator bool(AnimationState state) { return (object)state != null; }
		internal AnimationState Copy() { return (AnimationState)MemberwiseClone(); }

		internal void Advance(float dt)
		{
			if (fadeTarget >= 0)
			{
				weight = Mathf.MoveTowards(weight, fadeTarget, fadeSpeed * dt);
				if (weight == fadeTarget) { if (fadeTarget == 0) enabled = false; fadeTarget = -1; }
			}
			if (!enabled) return;
			time += speed * dt;
			WrapMode mode = wrapMode == WrapMode.Default ? clipValue.wrapMode : wrapMode;
			if ((mode == WrapMode.Once || mode == WrapMode.Default) && (time >= length || time < 0)) { enabled = false; time = 0; }
		}
	}

	/// <summary>Holds named states of clips; Play, CrossFade and Sample as the scripts use them.</summary>
	public class Animation : Behaviour, IEnumerable, ITicking
	{
		readonly List<AnimationState> states = new List<AnimationState>();
		public AnimationClip clip { get; set; }
		public bool playAutomatically { get; set; } = true;
		public WrapMode wrapMode { get; set; }

		public AnimationState this[string name] { get { return states.FirstOrDefault(s => s.name == name); } }
		public IEnumerator GetEnumerator() { return states.ToList().GetEnumerator(); }
		public void AddClip(AnimationClip clip, string newName)
		{
			states.RemoveAll(s => s.name == newName);
			states.Add(new AnimationState { name = newName, clipValue = clip, wrapMode = clip.wrapMode });
		}
		/// <summary>Instantiate: the copy gets states of its own for the same clips.</summary>
		internal void CopyStates(Animation from) { states.Clear(); states.AddRange(from.states.Select(s => s.Copy())); }
		public bool isPlaying { get { return states.Any(s => s.enabled); } }
		public bool IsPlaying(string name) { AnimationState s = this[name]; return s != null && s.enabled; }

		void Awake()
		{
			if (clip != null && this[clip.name] == null) AddClip(clip, clip.name);
			if (playAutomatically && clip != null) Play();
		}

		public bool Play() { return clip != null && Play(clip.name); }
		public bool Play(string animation)
		{
			AnimationState target = this[animation];
			if (target == null) { Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!"); return false; }
			foreach (AnimationState s in states) if (s.layer == target.layer && s != target) { s.enabled = false; s.weight = 0; }
			target.enabled = true;
			target.weight = 1;
			target.fadeTarget = -1;
			if (target.time >= target.length || target.time < 0) target.time = 0;
			return true;
		}
		public void CrossFade(string animation) { CrossFade(animation, 0.3f); }
		public void CrossFade(string animation, float fadeLength)
		{
			AnimationState target = this[animation];
			if (target == null) { Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!"); return; }
			float speed = fadeLength <= 0 ? float.MaxValue : 1 / fadeLength;
			foreach (AnimationState s in states)
				if (s.layer == target.layer && s != target && s.enabled) { s.fadeTarget = 0; s.fadeSpeed = speed; }
			if (!target.enabled && (target.time >= target.length || target.time < 0)) target.time = 0;
			target.enabled = true;
			target.fadeTarget = 1;
			target.fadeSpeed = speed;
		}
		public void Stop() { foreach (AnimationState s in states) { s.enabled = false; s.time = 0; } }
		/// <summary>
		/// Does nothing in this stub, since no pose is computed. Unity's Sample applies the current
		/// states' pose to the object at once.
		/// </summary>
		public void Sample() { }
		void ITicking.Tick(float dt) { if (enabled) foreach (AnimationState s in states) s.Advance(dt); }
	}

	public class AudioClip : Object
	{
		public float length { get; set; } = 1;
	}

	/// <summary>Plays for its clip's length (or until stopped, when it loops); no sound is made.</summary>
	public class AudioSource : Behaviour, ITicking
	{
		float playedFor = -1, delay;
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1;
		public float pitch { get; set; } = 1;
		public bool loop { get; set; }
		public bool playOnAwake { get; set; }
		public int PlayCount { get; private set; }
		public bool isPlaying { get { return playedFor >= 0; } }

		void Awake() { if (playOnAwake) Play(); }
		public void Play() { Play(0UL); }
		/// <summary>Plays after a delay given in samples at 44.1 kHz, as Unity's Play(ulong).</summary>
		public void Play(ulong delaySamples)
		{
			playedFor = 0;
			delay = delaySamples / 44100f;
			PlayCount++;
		}
		public void Stop() { playedFor = -1; }
		void ITicking.Tick(float dt)
		{
			if (playedFor < 0) return;
			playedFor += dt * pitch;
			if (!loop && clip != null && playedFor > clip.length + delay) playedFor = -1;
		}
	}
}
