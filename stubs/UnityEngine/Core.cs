// Stand-in for the Unity engine (not Unity itself): the object model and the frame loop, with only the
// members that src/ calls. It runs the scripts for real: Awake/Start/Update/LateUpdate/OnGUI, coroutines,
// Invoke, Instantiate, Destroy and scene loads. Nothing is rendered; host/ plays the engine's part.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		static int nextId;
		internal bool destroyed;
		readonly int id = ++nextId;
		string nameValue;
		public virtual string name { get { return nameValue; } set { nameValue = value; } }

		public int GetInstanceID() { return id; }
		public override string ToString() { return name + " (" + GetType().Name + ")"; }
		public override bool Equals(object o) { return o is Object other ? this == other : o == null && !this; }
		public override int GetHashCode() { return id; }
		public static implicit operator bool(Object o) { return (object)o != null && !o.destroyed; }
		public static bool operator ==(Object a, Object b)
		{
			bool aNull = (object)a == null || a.destroyed, bNull = (object)b == null || b.destroyed;
			return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public static Object Instantiate(Object original) { return Engine.Clone(original, null); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Engine.Clone(original, t => { t.position = position; t.rotation = rotation; }); }
		public static T Instantiate<T>(T original) where T : Object { return (T)Engine.Clone(original, null); }
		public static void Destroy(Object obj) { Destroy(obj, 0); }
		public static void Destroy(Object obj, float delay) { if ((object)obj != null) Engine.destroyQueue.Add((obj, Time.time + delay)); }
		public static void DestroyImmediate(Object obj) { Engine.DestroyNow(obj); }
		public static void DontDestroyOnLoad(Object obj)
		{
			GameObject go = obj as GameObject ?? (obj as Component)?.gameObject;
			if (go != null) go.transform.root.gameObject.keep = true;
		}
		public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }
		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
		public static Object[] FindObjectsOfType(Type type)
		{
			if (typeof(GameObject).IsAssignableFrom(type)) return Engine.objects.Where(g => g && g.activeInHierarchy).ToArray();
			Object[] found = Engine.objects.Where(g => g && g.activeInHierarchy).SelectMany(g => g.components).Where(c => c && type.IsInstanceOfType(c)).ToArray();
			// As in Unity, the array's element type is the type asked for (so "as T[]" works).
			Array typed = Array.CreateInstance(type, found.Length);
			Array.Copy(found, typed, found.Length);
			return (Object[])typed;
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelfValue = true, keep, isPrefab;
		public int layer { get; set; }
		public string tag { get; set; } = "Untagged";

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, false) { }
		internal GameObject(string name, bool prefab)
		{
			this.name = name;
			isPrefab = prefab;
			AddComponentInternal(typeof(Transform));
			if (!prefab) Engine.objects.Add(this);
		}
		public GameObject(string name, params Type[] types) : this(name) { foreach (Type t in types) AddComponent(t); }

		public Transform transform { get { return (Transform)components[0]; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return activeSelfValue; } }
		public bool activeInHierarchy { get { return activeSelfValue && !isPrefab && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
		public bool active { get { return activeInHierarchy; } set { SetActive(value); } }
		public void SetActive(bool value)
		{
			bool was = activeInHierarchy;
			activeSelfValue = value;
			// Turning an object off calls no OnDisable in this stub, unlike Unity, which calls
			// OnDisable on the object's enabled behaviours when it goes inactive.
			if (!was && activeInHierarchy) Engine.Activate(this);
		}
		public void SetActiveRecursively(bool value)
		{
			foreach (Transform t in transform.AllChildren()) t.gameObject.activeSelfValue = value;
			SetActive(value);
		}

		internal Component AddComponentInternal(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			c.gameObject = this;
			components.Add(c);
			return c;
		}
		public Component AddComponent(Type type)
		{
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type req in new[] { rc.m_Type0, rc.m_Type1 })
					if (req != null && GetComponent(req) == null) AddComponent(req);
			Component c = AddComponentInternal(type);
			if (activeInHierarchy) Engine.Awaken(c);
			return c;
		}
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component GetComponent(Type type) { return components.FirstOrDefault(c => c && type.IsInstanceOfType(c)); }
		public T GetComponent<T>() { return components.Where(c => c).OfType<T>().FirstOrDefault(); }
		public Component GetComponent(string type) { return components.FirstOrDefault(c => c && c.GetType().Name == type); }
		public Component[] GetComponents(Type type) { return components.Where(c => c && type.IsInstanceOfType(c)).ToArray(); }
		public T[] GetComponents<T>() { return components.Where(c => c).OfType<T>().ToArray(); }
		public T GetComponentInChildren<T>() { return GetComponentsInChildren<T>().FirstOrDefault(); }
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return transform.AllChildren().Where(t => includeInactive || t.gameObject.activeInHierarchy).SelectMany(t => t.gameObject.GetComponents<T>()).ToArray();
		}
		/// <summary>
		/// A message that no MonoBehaviour has a method for is dropped silently in this stub,
		/// unlike Unity, whose default options log an error for a missing receiver.
		/// </summary>
		public void SendMessage(string methodName) { foreach (Component c in components.ToArray()) if (c is MonoBehaviour) Engine.Call(c, methodName); }

		public static GameObject Find(string name)
		{
			return Engine.objects.FirstOrDefault(g => g && g.activeInHierarchy && (g.name == name || g.transform.Path() == name.TrimStart('/')));
		}
		/// <summary>
		/// A tag that is not defined gives null in this stub, unlike Unity, which throws for it.
		/// </summary>
		public static GameObject FindWithTag(string tag) { return Engine.objects.FirstOrDefault(g => g && g.activeInHierarchy && g.tag == tag); }
		public static void DestroyObject(Object obj) { Destroy(obj); }
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		/// <summary>As in Unity, a component's name is its object's name.</summary>
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
		public Transform transform { get { return gameObject.transform; } }
		public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Component GetComponent(Type type) { return gameObject.GetComponent(type); }
		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
		public Component GetComponent(string type) { return gameObject.GetComponent(type); }
		public Component[] GetComponents(Type type) { return gameObject.GetComponents(type); }
		public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() { return gameObject.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
		public void SendMessage(string methodName) { gameObject.SendMessage(methodName); }
	}

	public class Behaviour : Component
	{
		bool enabledValue = true;
		public bool enabled
		{
			get { return enabledValue; }
			set
			{
				if (enabledValue == value) return;
				enabledValue = value;
				if (awoken && gameObject.activeInHierarchy) Engine.Call(this, value ? "OnEnable" : "OnDisable");
			}
		}
		internal bool awoken, started;
	}

	public class MonoBehaviour : Behaviour
	{
		public bool useGUILayout { get; set; } = true;

		public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine); }
		public Coroutine StartCoroutine(string methodName) { return StartCoroutine((IEnumerator)Engine.Call(this, methodName)); }
		public Coroutine StartCoroutine_Auto(IEnumerator routine) { return StartCoroutine(routine); }
		/// <summary>
		/// This stops every coroutine whose routine came from a method of that name, even one
		/// started from an IEnumerator; Unity's string overload stops only coroutines that were
		/// started by name.
		/// </summary>
		public void StopCoroutine(string methodName) { Engine.coroutines.RemoveAll(c => c.owner == this && c.method == methodName); }
		public void StopAllCoroutines() { Engine.coroutines.RemoveAll(c => c.owner == this); }
		public void Invoke(string methodName, float time) { Engine.invokes.Add((this, methodName, Time.time + time)); }
		public void CancelInvoke() { Engine.invokes.RemoveAll(i => i.owner == this); }
		public bool IsInvoking(string methodName) { return Engine.invokes.Any(i => i.owner == this && i.method == methodName); }
		public static void print(object message) { Debug.Log(message); }
	}

	public class YieldInstruction { }
	public sealed class Coroutine : YieldInstruction
	{
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal MonoBehaviour owner;
		internal string method;
		internal object waitingOn;
		internal bool done;
	}
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
	public class AsyncOperation : YieldInstruction
	{
		/// <summary>
		/// An operation counts as done from its creation in this stub unless isDone is set
		/// otherwise, so progress reads 1 at once; in Unity it becomes done only when its work
		/// ends.
		/// </summary>
		public bool isDone { get; internal set; } = true;
		public float progress { get { return isDone ? 1 : 0; } }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0, m_Type1;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
		public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
	}
	public sealed class ExecuteInEditMode : Attribute { }
	public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
	[AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }

	/// <summary>The engine's frame loop; host/ drives it.</summary>
	public static class Engine
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<(MonoBehaviour owner, string method, float time)> invokes = new List<(MonoBehaviour, string, float)>();
		internal static readonly List<(Object obj, float time)> destroyQueue = new List<(Object, float)>();
		internal static readonly List<ITicking> ticking = new List<ITicking>();
		internal static string pendingLevel;
		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

		/// <summary>Builds the named scene; set by the host.</summary>
		public static Action<string> SceneBuilder;
		/// <summary>The scenes in build order (Application.loadedLevel and LoadLevel(int)).</summary>
		public static List<string> SceneNames = new List<string>();
		/// <summary>Scene loads taken this run, in order.</summary>
		public static event Action<string> LevelLoaded;

		/// <summary>A GameObject that is not in the scene: a prefab to Instantiate.</summary>
		public static GameObject NewPrefab(string name) { return new GameObject(name, true); }
		public static IEnumerable<GameObject> Objects { get { return objects.Where(g => g); } }

		/// <summary>Ends the running game, as quitting does (every object destroyed), and starts a clean slate at time 0.</summary>
		public static void Reset()
		{
			foreach (GameObject g in objects.ToList()) if (g && g.transform.parent == null) DestroyNow(g);
			objects.Clear(); coroutines.Clear(); invokes.Clear(); destroyQueue.Clear(); ticking.Clear();
			pendingLevel = null;
			LevelLoaded = null;
			Time.Reset();
			Input.Reset();
			GUI.Reset();
			Application.loadedLevelName = "";
			Application.loadedLevel = 0;
		}

		/// <summary>Loads the first scene at once, as the player does at launch.</summary>
		public static void LoadFirstScene(string name) { pendingLevel = name; TakeLevelLoad(); }

		public static void Step(float deltaTime)
		{
			Time.Advance(deltaTime);
			StartPending();
			// No FixedUpdate is ever called in this frame loop, unlike Unity, which calls it on a
			// fixed time step.
			foreach (Behaviour b in Live()) if (b.started && b.enabled && b) Call(b, "Update");
			foreach (var inv in invokes.Where(i => i.time <= Time.time).ToList())
			{
				invokes.Remove(inv);
				if (inv.owner && inv.owner.gameObject.activeInHierarchy) Call(inv.owner, inv.method);
			}
			foreach (Coroutine c in coroutines.ToList()) if (coroutines.Contains(c)) Advance(c, false);
			foreach (ITicking t in ticking.ToList()) if (((Component)t) && ((Component)t).gameObject.activeInHierarchy) t.Tick(deltaTime);
			// As in Unity, behaviours enabled or instantiated during the frame start before it ends.
			StartPending();
			foreach (Behaviour b in Live()) if (b.started && b.enabled && b) Call(b, "LateUpdate");
			GUI.BeginFrame();
			// Each behaviour's OnGUI runs once a frame here, while Unity calls it at least twice a
			// frame, for layout and for repaint, and again for each input event.
			foreach (Behaviour b in Live()) if (b.started && b.enabled && b && b is MonoBehaviour) { GUI.BeginOnGUI(); Call(b, "OnGUI"); }
			GUI.EndFrame();
			Input.EndFrame();
			foreach (var d in destroyQueue.Where(d => d.time <= Time.time).ToList()) { destroyQueue.Remove(d); DestroyNow(d.obj); }
			TakeLevelLoad();
		}

		static void StartPending()
		{
			foreach (Behaviour b in Live())
				if (!b.started && b.awoken && b.enabled)
				{
					b.started = true;
					object r = Call(b, "Start");
					if (r is IEnumerator e && b is MonoBehaviour mb) StartCoroutine(mb, e);
				}
		}

		static void TakeLevelLoad()
		{
			while (pendingLevel != null)
			{
				string level = pendingLevel;
				pendingLevel = null;
				foreach (GameObject g in objects.ToList()) if (g && !g.transform.root.gameObject.keep) DestroyNow(g);
				destroyQueue.Clear();
				Application.loadedLevelName = level;
				Application.loadedLevel = Math.Max(0, SceneNames.IndexOf(level));
				LevelLoaded?.Invoke(level);
				SceneBuilder?.Invoke(level);
				// Only behaviours on objects kept through the load get OnLevelWasLoaded here;
				// Unity also sends it to the behaviours of the scene just loaded.
				foreach (Behaviour b in Live()) if (b.gameObject.keep) Call(b, "OnLevelWasLoaded", Application.loadedLevel);
			}
		}

		static List<Behaviour> Live()
		{
			return objects.Where(g => g && g.activeInHierarchy).SelectMany(g => g.components.ToList()).OfType<Behaviour>().Where(b => b).ToList();
		}

		internal static void Activate(GameObject go)
		{
			foreach (Transform t in go.transform.AllChildren())
				if (t.gameObject.activeInHierarchy)
					foreach (Component c in t.gameObject.components.ToList()) Awaken(c);
		}

		internal static void Awaken(Component c)
		{
			if (c is ITicking tk && !ticking.Contains(tk)) ticking.Add(tk);
			if (!(c is Behaviour b)) return;
			if (!b.awoken) { b.awoken = true; Call(b, "Awake"); }
			if (b.enabled && b) Call(b, "OnEnable");
		}

		internal static void DestroyNow(Object obj)
		{
			if (!obj) return;
			if (obj is GameObject go)
			{
				go.transform.parent = null;
				foreach (Transform t in go.transform.AllChildren().Reverse().ToList())
				{
					foreach (Component c in t.gameObject.components.Skip(1).ToList()) DestroyNow(c);
					t.destroyed = t.gameObject.destroyed = true;
					objects.Remove(t.gameObject);
				}
				return;
			}
			if (obj is Component comp)
			{
				if (comp is Behaviour b && b.awoken)
				{
					if (b.enabled && comp.gameObject.activeInHierarchy) Call(b, "OnDisable");
					Call(b, "OnDestroy");
				}
				coroutines.RemoveAll(c => c.owner == comp);
				invokes.RemoveAll(i => i.owner == comp);
				if (comp is ITicking tk) ticking.Remove(tk);
				comp.destroyed = true;
				comp.gameObject.components.Remove(comp);
				return;
			}
			obj.destroyed = true;
		}

		internal static object Call(Component target, string method, params object[] args)
		{
			Type type = target.GetType();
			if (!methods.TryGetValue((type, method), out MethodInfo m))
			{
				for (Type t = type; t != null && m == null; t = t.BaseType)
					m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.FirstOrDefault(x => x.Name == method && x.GetParameters().Length <= 1);
				methods[(type, method)] = m;
			}
			if (m == null) return null;
			try
			{
				return m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { args.Length > 0 ? args[0] : null });
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
				return null;
			}
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			var c = new Coroutine { owner = owner, method = routine?.GetType().Name.Split('>')[0].TrimStart('<') };
			if (routine == null) { c.done = true; return c; }
			c.stack.Push(routine);
			coroutines.Add(c);
			Advance(c, true);
			return c;
		}

		static void Advance(Coroutine c, bool first)
		{
			if (!c.owner || !c.owner.gameObject.activeInHierarchy) { Finish(c); return; }
			if (!first && !Ready(c.waitingOn)) return;
			c.waitingOn = null;
			while (c.stack.Count > 0)
			{
				IEnumerator top = c.stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); Finish(c); return; }
				if (!more) { c.stack.Pop(); continue; }
				object y = top.Current;
				if (y is IEnumerator nested) { c.stack.Push(nested); continue; }
				if (y is WaitForSeconds w) y = Time.time + w.seconds;
				c.waitingOn = y;
				// Only null, a float and a WaitForSeconds hold a routine until a later frame. Any
				// other value that is ready, such as yield return 0 or true, resumes the routine
				// in the same frame, unlike Unity, where every yield waits at least one frame. A
				// bare float is read as a Time.time deadline, so yield return 1.5f waits until
				// that time rather than one frame.
				if (!Ready(y) || y == null || y is float) return;
			}
			Finish(c);
		}

		static bool Ready(object waitingOn)
		{
			switch (waitingOn)
			{
				case float until: return Time.time >= until;
				case WWW www: return www.isDone;
				case AsyncOperation op: return op.isDone;
				case Coroutine other: return other.done;
				default: return true;
			}
		}

		static void Finish(Coroutine c) { c.done = true; coroutines.Remove(c); }

		internal static Object Clone(Object original, Action<Transform> place)
		{
			if (original is GameObject go) return CloneGameObject(go, place);
			if (original is Component comp)
			{
				GameObject copy = CloneGameObject(comp.gameObject, place);
				return copy.components[comp.gameObject.components.IndexOf(comp)];
			}
			// The shallow copy also takes the original's id field, so it keeps the same instance
			// ID and hash, unlike Unity, which gives every instantiated object its own ID.
			return (Object)original.GetType().GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(original, null);
		}

		static GameObject CloneGameObject(GameObject source, Action<Transform> place)
		{
			var map = new Dictionary<Object, Object>();
			GameObject root = CopyTree(source, null, map);
			foreach (var pair in map)
				if (pair.Key is Component from && !(from is Transform)) CopyFields(from, (Component)pair.Value, map);
			root.name = source.name + "(Clone)";
			root.transform.localPosition = source.transform.localPosition;
			root.transform.localRotation = source.transform.localRotation;
			root.transform.localScale = source.transform.localScale;
			place?.Invoke(root.transform);
			if (root.activeInHierarchy) Activate(root);
			return root;
		}

		static GameObject CopyTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
		{
			var copy = new GameObject(source.name) { layer = source.layer, tag = source.tag, activeSelfValue = false };
			map[source] = copy;
			map[source.transform] = copy.transform;
			copy.transform.SetParentInternal(parent);
			copy.transform.localPosition = source.transform.localPosition;
			copy.transform.localRotation = source.transform.localRotation;
			copy.transform.localScale = source.transform.localScale;
			foreach (Component c in source.components.Skip(1)) map[c] = copy.AddComponentInternal(c.GetType());
			foreach (Transform child in source.transform.children.ToList()) CopyTree(child.gameObject, copy.transform, map);
			copy.activeSelfValue = source.activeSelfValue;
			return copy;
		}

		static void CopyFields(object from, object to, Dictionary<Object, Object> map)
		{
			for (Type t = from.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField)) || t.Assembly == typeof(Engine).Assembly))
						f.SetValue(to, Remap(f.GetValue(from), map));
			if (from is Behaviour b) ((Behaviour)to).enabled = b.enabled;
			if (from is Animation anim) ((Animation)to).CopyStates(anim);
		}

		static object Remap(object value, Dictionary<Object, Object> map)
		{
			if (value is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : value;
			if (value is Array a && !a.GetType().GetElementType().IsValueType)
			{
				Array copy = (Array)a.Clone();
				for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i), map), i);
				return copy;
			}
			if (value is IList list && value.GetType().IsGenericType)
			{
				var copy = (IList)Activator.CreateInstance(value.GetType());
				foreach (object item in list) copy.Add(Remap(item, map));
				return copy;
			}
			return value;
		}
	}

	internal interface ITicking { void Tick(float deltaTime); }
}
