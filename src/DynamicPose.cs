/*
 * Builds attack clip names from a prefix and a list of suffixes and sets each matching clip on
 * this object's Animation to the attack layer, holding its last frame, disabled and rewound.
 * Initialize must run before GetDefaultAttackNames returns a non-null array. Attack pairs a 2D
 * position with a set of clip names.
 */
using UnityEngine;

public class DynamicPose : MonoBehaviour
{
	public bool debug;

	public string normalAttackPrefix = "Attack";
	public string[] normalAttackPostfixes = new string[]{ "10frames", "15frames", "30frames" };

	private string[] defaultAttackNames;

	public void Initialize()
	{
		InitializeDefaultAttacks();
	}

	public void InitializeDefaultAttacks()
	{
		string prefix = normalAttackPrefix;
		string[] postfixes = normalAttackPostfixes;
		defaultAttackNames = MakeAttackNames(prefix, postfixes);

		foreach(string aniName in defaultAttackNames)
			InitAttackState(aniName);			
	}

	private string[] MakeAttackNames(string prefix, string[] postfixes)
	{
		int s = postfixes.Length;
		string[] res = new string[s];

		for(int i = 0; i < s; i++)
			res[i] = prefix + postfixes[i];

		return res;
	}

	public string[] GetDefaultAttackNames()
	{
		return defaultAttackNames;
	}

	private void InitAttackState(string aniName)
	{
		if(debug)
			Debug.Log("Initializing: " + aniName);

		// A missing clip is logged and skipped, and the other names are still set up.
		AnimationState s = animation[aniName];
		
		if(s == null)
		{
			Debug.LogError("Could not init attack: " + aniName);
			return;
		}

		s.layer = SnakeAnimations.AttackLayer;
		// ClampForever holds the final pose after playing; disabled at time 0, the clip stays
		// still until enabled.
		s.wrapMode = WrapMode.ClampForever;
		s.enabled = false;
		s.time = 0;
	}

	public class Attack
	{
		public readonly Vector2 pos;
		public readonly string[] names;

		public Attack(float x, float y, params string[] names)
		{
			pos = new Vector2(x, y);
			this.names = names;
		}
	}
}
