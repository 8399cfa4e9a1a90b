// Stand-in for the Unity engine: the object model (Object, GameObject, Component, Behaviour, MonoBehaviour).
// The runtime that calls the messages (Awake, Start, Update ...) is in Runtime.cs.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

	public class Object
	{
		string objectName = "";
		internal bool destroyed;
		internal bool destroyPending;

		public virtual string name { get { return objectName; } set { objectName = value ?? ""; } }

		/// <summary>
		/// The runtime hash used here is not guaranteed to be distinct for two live objects, unlike
		/// Unity's instance IDs, which are unique.
		/// </summary>
		public int GetInstanceID() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public override bool Equals(object o) { return o is Object ? this == (Object)o : (o == null && destroyed); }
		public override int GetHashCode() { return GetInstanceID(); }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		public static Object Instantiate(Object original) { return Cloner.Clone(original, null, false, Vector3.zero, Quaternion.identity); }
		public static Object Instantiate(Object original, Transform parent) { return Cloner.Clone(original, parent, false, Vector3.zero, Quaternion.identity); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Cloner.Clone(original, null, true, position, rotation); }
		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }

		public static void Destroy(Object obj) { Destroy(obj, 0); }
		public static void Destroy(Object obj, float delay)
		{
			if (IsNull(obj) || obj.destroyPending) return;
			if (delay > 0) { EngineLoop.DestroyLater(obj, Time.time + delay); return; }
			obj.destroyPending = true;
			EngineLoop.QueueDestroy(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			if (go == null && target is Component) go = ((Component)target).gameObject;
			if (go != null) go.transform.root.gameObject.persistent = true;
		}

		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
		public static Object FindObjectOfType(Type type)
		{
			foreach (Object o in EngineLoop.FindAll(type)) return o;
			return null;
		}
		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<T> list = new List<T>();
			foreach (Object o in EngineLoop.FindAll(typeof(T))) list.Add((T)o);
			return list.ToArray();
		}
		public static Object[] FindObjectsOfType(Type type)
		{
			return new List<Object>(EngineLoop.FindAll(type)).ToArray();
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool self = true;
		internal bool persistent;
		internal bool isPrefab;
		internal long order;
		Transform tr;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, false) { }
		public GameObject(string name, params Type[] types) : this(name, false)
		{
			foreach (Type t in types) AddComponent(t);
		}
		internal GameObject(string name, bool rect)
		{
			this.name = name;
			tr = rect ? new RectTransform() : new Transform();
			tr.go = this;
			components.Add(tr);
			EngineLoop.Register(this);
		}

		public GameObject gameObject { get { return this; } }
		public Transform transform { get { return tr; } }
		// A RectTransform added to a plain object takes the Transform's place in the hierarchy.
		void ReplaceTransform(Transform t)
		{
			t.CopyFrom(tr);
			t.parentT = tr.parentT;
			if (t.parentT != null) t.parentT.children[t.parentT.children.IndexOf(tr)] = t;
			t.children.AddRange(tr.children);
			foreach (Transform c in t.children) c.parentT = t;
			components[components.IndexOf(tr)] = t;
			t.go = this;
			tr = t;
		}

		/// <summary>
		/// Any string is taken as a tag in this stub, unlike Unity, whose setter throws for a tag
		/// that is not defined in the project.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		/// <summary>
		/// Any int is stored as the layer in this stub, unlike Unity, which accepts only 0 to 31
		/// and logs an error for other values.
		/// </summary>
		public int layer { get; set; }
		public bool activeSelf { get { return self; } }
		public bool activeInHierarchy
		{
			get { return self && !destroyed && (tr.parent == null || tr.parent.gameObject.activeInHierarchy); }
		}
		// In the scene (not a prefab template): its messages run.
		internal bool Live { get { return !destroyed && !tr.root.gameObject.isPrefab; } }
		internal bool RunsMessages { get { return activeInHierarchy && Live; } }

		public bool CompareTag(string t) { return tag == t; }

		public void SetActive(bool value)
		{
			if (self == value) return;
			self = value;
			EngineLoop.Refresh(this, true);
		}

		public Component AddComponent(Type type)
		{
			if (type == typeof(RectTransform))
			{
				if (!(tr is RectTransform)) ReplaceTransform(new RectTransform());
				return tr;
			}
			Component c = (Component)Activator.CreateInstance(type, true);
			c.go = this;
			components.Add(c);
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type t in new Type[] { rc.m_Type0, rc.m_Type1 })
					if (t != null && GetComponent(t) == null) AddComponent(t);
			EngineLoop.Refresh(this, false);
			return c;
		}
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
				if (!c.destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}
		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component[] GetComponents(Type type) { return Collect(type, false, false, true).ToArray(); }
		public T[] GetComponents<T>() { return Cast<T>(Collect(typeof(T), false, false, true)); }

		public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }
		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			List<Component> l = Collect(type, true, false, includeInactive);
			return l.Count > 0 ? l[0] : null;
		}
		public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T), false); }
		public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return Collect(type, true, false, includeInactive).ToArray(); }
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return Cast<T>(Collect(typeof(T), true, false, includeInactive)); }

		public Component GetComponentInParent(Type type)
		{
			List<Component> l = Collect(type, false, true, false);
			return l.Count > 0 ? l[0] : null;
		}
		public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }

		static T[] Cast<T>(List<Component> l)
		{
			T[] a = new T[l.Count];
			for (int i = 0; i < a.Length; i++) a[i] = (T)(object)l[i];
			return a;
		}

		internal List<Component> Collect(Type type, bool children, bool parents, bool includeInactive)
		{
			List<Component> res = new List<Component>();
			if (children) CollectDown(this, type, includeInactive, res);
			else if (parents)
			{
				for (Transform t = tr; t != null; t = t.parent)
					if (includeInactive || t.gameObject.activeInHierarchy)
						t.gameObject.CollectSelf(type, res);
			}
			else CollectSelf(type, res);
			return res;
		}
		void CollectSelf(Type type, List<Component> res)
		{
			foreach (Component c in components)
				if (!c.destroyed && type.IsInstanceOfType(c)) res.Add(c);
		}
		static void CollectDown(GameObject g, Type type, bool includeInactive, List<Component> res)
		{
			if (!includeInactive && !g.activeInHierarchy) return;
			g.CollectSelf(type, res);
			foreach (Transform c in g.tr.children) CollectDown(c.gameObject, type, includeInactive, res);
		}

		public void SendMessage(string methodName) { EngineLoop.SendMessage(this, methodName, null, false, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { EngineLoop.SendMessage(this, methodName, value, true, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { EngineLoop.SendMessage(this, methodName, null, false, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { EngineLoop.SendMessage(this, methodName, value, true, options); }

		public static GameObject Find(string name)
		{
			foreach (GameObject g in EngineLoop.Objects())
			{
				if (!g.RunsMessages) continue;
				if (name.Contains("/"))
				{
					string n = name.TrimStart('/');
					if (g.transform.parent == null)
					{
						int i = n.IndexOf('/');
						if (g.name == n.Substring(0, i)) { Transform f = g.transform.Find(n.Substring(i + 1)); if (f != null && f.gameObject.activeInHierarchy) return f.gameObject; }
					}
				}
				else if (g.name == name) return g;
			}
			return null;
		}
		public static GameObject FindGameObjectWithTag(string tag)
		{
			foreach (GameObject g in EngineLoop.Objects())
				if (g.RunsMessages && g.tag == tag) return g;
			return null;
		}
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			List<GameObject> l = new List<GameObject>();
			foreach (GameObject g in EngineLoop.Objects())
				if (g.RunsMessages && g.tag == tag) l.Add(g);
			return l.ToArray();
		}
	}

	public class Component : Object
	{
		internal GameObject go;

		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return go.transform; } }
		public override string name { get { return go != null ? go.name : base.name; } set { if (go != null) go.name = value; else base.name = value; } }
		public string tag { get { return go.tag; } set { go.tag = value; } }
		public bool CompareTag(string t) { return go.tag == t; }

		public Component GetComponent(Type type) { return go.GetComponent(type); }
		public T GetComponent<T>() { return go.GetComponent<T>(); }
		public Component[] GetComponents(Type type) { return go.GetComponents(type); }
		public T[] GetComponents<T>() { return go.GetComponents<T>(); }
		public Component GetComponentInChildren(Type type) { return go.GetComponentInChildren(type); }
		public Component GetComponentInChildren(Type type, bool includeInactive) { return go.GetComponentInChildren(type, includeInactive); }
		public T GetComponentInChildren<T>() { return go.GetComponentInChildren<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive) { return go.GetComponentInChildren<T>(includeInactive); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return go.GetComponentsInChildren(type, includeInactive); }
		public T[] GetComponentsInChildren<T>() { return go.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return go.GetComponentsInChildren<T>(includeInactive); }
		public Component GetComponentInParent(Type type) { return go.GetComponentInParent(type); }
		public T GetComponentInParent<T>() { return go.GetComponentInParent<T>(); }

		public void SendMessage(string methodName) { go.SendMessage(methodName); }
		public void SendMessage(string methodName, object value) { go.SendMessage(methodName, value); }
		public void SendMessage(string methodName, SendMessageOptions options) { go.SendMessage(methodName, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { go.SendMessage(methodName, value, options); }
	}

	public class Behaviour : Component
	{
		internal bool en = true;

		public bool enabled
		{
			get { return en; }
			set
			{
				if (en == value) return;
				en = value;
				if (go != null) EngineLoop.Refresh(go, false);
			}
		}
		public bool isActiveAndEnabled { get { return en && go != null && go.activeInHierarchy; } }
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, onEnabled, started;

		public Coroutine StartCoroutine(IEnumerator routine) { return Coroutines.Start(this, routine); }
		public void StopCoroutine(IEnumerator routine) { Coroutines.Stop(this, c => c.Routine == routine); }
		public void StopCoroutine(Coroutine routine) { Coroutines.Stop(this, c => c == routine); }
		public void StopAllCoroutines() { Coroutines.Stop(this, c => true); }
		public static void print(object message) { Debug.Log(message); }
	}
}
