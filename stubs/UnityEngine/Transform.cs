// Stand-in for the Unity engine: Transform (hierarchy, local and world placement).
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal readonly List<Transform> children = new List<Transform>();
		Transform parentValue;
		public Vector3 localPosition { get; set; }
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = Vector3.one;

		public Transform parent { get { return parentValue; } set { SetParentInternal(value); } }
		internal void SetParentInternal(Transform value)
		{
			Vector3 pos = position;
			Quaternion rot = rotation;
			parentValue?.children.Remove(this);
			parentValue = value;
			value?.children.Add(this);
			position = pos;
			rotation = rot;
		}
		public Transform root { get { return parentValue == null ? this : parentValue.root; } }
		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }
		/// <summary>
		/// Checks direct children by exact name only. Unity's Find also takes a path with "/" to
		/// reach deeper descendants.
		/// </summary>
		public Transform Find(string name) { return children.FirstOrDefault(c => c.gameObject.name == name); }
		public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }
		internal IEnumerable<Transform> AllChildren() { yield return this; foreach (Transform c in children.ToList()) foreach (Transform d in c.AllChildren()) yield return d; }
		internal string Path() { return parentValue == null ? gameObject.name : parentValue.Path() + "/" + gameObject.name; }

		public Vector3 position
		{
			get { return parentValue == null ? localPosition : parentValue.TransformPoint(localPosition); }
			set { localPosition = parentValue == null ? value : parentValue.InverseTransformPoint(value); }
		}
		public Quaternion rotation
		{
			get { return parentValue == null ? localRotation : parentValue.rotation * localRotation; }
			set { localRotation = parentValue == null ? value : Quaternion.Inverse(parentValue.rotation) * value; }
		}
		public Vector3 lossyScale { get { return parentValue == null ? localScale : Vector3.Scale(parentValue.lossyScale, localScale); } }
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }
		public Vector3 up { get { return rotation * Vector3.up; } }
		public Vector3 right { get { return rotation * Vector3.right; } }
		public Vector3 forward { get { return rotation * Vector3.forward; } }

		public Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 local = Quaternion.Inverse(rotation) * (p - position);
			Vector3 s = lossyScale;
			return new Vector3(s.x == 0 ? 0 : local.x / s.x, s.y == 0 ? 0 : local.y / s.y, s.z == 0 ? 0 : local.z / s.z);
		}
	}
}
