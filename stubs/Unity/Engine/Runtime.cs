// Stand-in for the Unity engine: the player loop. EngineHost (stand-in only) is what the console host drives;
// EngineLoop calls the MonoBehaviour messages by reflection, runs Destroy at the end of the frame, loads scenes,
// and Cloner does Instantiate. Coroutines are in Coroutines.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	// Stand-in only: the Unity player's loop, driven by the host and the tests.
	public static class EngineHost
	{
		public static string ResourcesPath = "Resources";
		public static string DataPath = "gamedata";
		public static event Action FrameStarted;
		public static bool QuitRequested { get; internal set; }

		public static void RegisterScene(string name, Action build) { EngineLoop.scenes[name] = build; }

		public static void Step(float deltaTime)
		{
			Time.Advance(deltaTime);
			Input.BeginFrame();
			Action started = FrameStarted;
			if (started != null)
			{
				try { started(); }
				catch (Exception e) { Debug.LogException(e); }
			}
			EngineLoop.Frame();
		}

		public static void Reset()
		{
			foreach (GameObject g in EngineLoop.Objects())
				if (g.transform.parent == null) EngineLoop.DestroyNow(g);
			EngineLoop.Clear();
			Time.Reset();
			Input.Reset();
			SceneManagement.SceneManager.Reset();
			QuitRequested = false;
		}

		public static IEnumerable<GameObject> RootObjects()
		{
			foreach (GameObject g in EngineLoop.Objects())
				if (g.transform.parent == null && !g.isPrefab) yield return g;
		}

		public static GameObject NewPrefab(string name)
		{
			GameObject g = new GameObject(name);
			g.isPrefab = true;
			return g;
		}

		// Stand-in only: the player going to the background and back (OnApplicationPause).
		public static void SetPaused(bool paused) { EngineLoop.Broadcast("OnApplicationPause", paused); }
	}

	internal static class EngineLoop
	{
		internal static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		static readonly List<GameObject> all = new List<GameObject>();
		static readonly List<Object> destroyQueue = new List<Object>();
		static readonly List<KeyValuePair<Object, float>> delayed = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<(Type, string, bool), MethodInfo> methods = new Dictionary<(Type, string, bool), MethodInfo>();
		static long counter;
		internal static int deferDepth;

		internal static void Register(GameObject g) { g.order = counter++; all.Add(g); }

		internal static void Clear()
		{
			all.Clear(); destroyQueue.Clear(); delayed.Clear(); Coroutines.Clear();
			deferDepth = 0;
		}

		internal static List<GameObject> Objects()
		{
			all.RemoveAll(g => g.destroyed);
			return new List<GameObject>(all);
		}

		// Active objects of the scene, parents before children.
		static List<GameObject> ActiveObjects()
		{
			List<GameObject> l = new List<GameObject>();
			foreach (GameObject g in Objects())
				if (g.transform.parentT == null && !g.isPrefab) Walk(g, l);
			return l;
		}
		static void Walk(GameObject g, List<GameObject> l)
		{
			if (!g.self || g.destroyed) return;
			l.Add(g);
			foreach (Transform t in g.transform.children) Walk(t.gameObject, l);
		}

		internal static IEnumerable<Object> FindAll(Type type)
		{
			foreach (GameObject g in ActiveObjects())
			{
				if (type.IsInstanceOfType(g)) yield return g;
				foreach (Component c in g.components.ToArray())
					if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
			}
		}

		static List<MonoBehaviour> Behaviours()
		{
			List<MonoBehaviour> l = new List<MonoBehaviour>();
			foreach (GameObject g in ActiveObjects())
				foreach (Component c in g.components)
					if (c is MonoBehaviour && !c.destroyed) l.Add((MonoBehaviour)c);
			return l;
		}

		// ---- messages ----

		internal static MethodInfo FindMethod(Type type, string name, bool withArg)
		{
			var key = (type, name, withArg);
			MethodInfo found;
			if (methods.TryGetValue(key, out found)) return found;
			// The exact parameter count first; given an argument, a method without parameters also takes it.
			found = Lookup(type, name, withArg ? 1 : 0) ?? (withArg ? Lookup(type, name, 0) : null);
			methods[key] = found;
			return found;
		}

		static MethodInfo Lookup(Type type, string name, int parameters)
		{
			for (Type t = type; t != null; t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == parameters) return m;
			return null;
		}

		// Calls a message if the behaviour has it; exceptions are logged, as Unity does.
		internal static bool Call(MonoBehaviour mb, string name, object arg = null, bool withArg = false)
		{
			MethodInfo m = FindMethod(mb.GetType(), name, withArg);
			if (m == null) return false;
			object[] args = null;
			ParameterInfo[] ps = m.GetParameters();
			if (ps.Length == 1)
			{
				object a = arg;
				if (a == null && ps[0].ParameterType.IsValueType) a = Activator.CreateInstance(ps[0].ParameterType);
				args = new object[] { a };
			}
			try
			{
				object r = m.Invoke(mb, args);
				// Any message that returns an IEnumerator, Update among them, is started as a
				// coroutine here; Unity does that only for some messages, such as Start, and not
				// for Update.
				IEnumerator e = r as IEnumerator;
				if (e != null) Coroutines.Start(mb, e);
			}
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
			catch (ArgumentException e) { Debug.LogException(e); }
			return true;
		}

		internal static void SendMessage(GameObject go, string name, object value, bool withArg, SendMessageOptions options)
		{
			bool received = false;
			if (go.RunsMessages)
				foreach (Component c in go.components.ToArray())
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb != null && !mb.destroyed && Call(mb, name, value, withArg)) received = true;
				}
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + name + " has no receiver!");
		}

		internal static void Broadcast(string name, object arg)
		{
			foreach (MonoBehaviour mb in Behaviours())
				if (!mb.destroyed) Call(mb, name, arg, arg != null);
		}

		// Brings the behaviours of an object (and its children) up to date with its active state:
		// Awake on first activation, OnEnable/OnDisable on changes, coroutines stop when it goes inactive.
		internal static void Refresh(GameObject go, bool recursive)
		{
			if (deferDepth > 0 || go.destroyed) return;
			RefreshSelf(go);
			if (recursive)
				foreach (Transform t in go.transform.children.ToArray())
					Refresh(t.gameObject, true);
		}

		static void RefreshSelf(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb.destroyed) continue;
				if (go.RunsMessages)
				{
					if (!mb.awoken)
					{
						mb.awoken = true;
						Call(mb, "Awake");
					}
					if (go.RunsMessages && !mb.destroyed)
					{
						if (mb.en && !mb.onEnabled) { mb.onEnabled = true; Call(mb, "OnEnable"); }
						else if (!mb.en && mb.onEnabled) { mb.onEnabled = false; Call(mb, "OnDisable"); }
					}
				}
				else
				{
					if (mb.onEnabled) { mb.onEnabled = false; Call(mb, "OnDisable"); }
					if (!go.RunsMessages) Coroutines.StopAll(mb);
				}
			}
		}

		// ---- the frame ----

		internal static void Frame()
		{
			// A frame here is scene load, timed destroys, Start, Update, coroutines, LateUpdate,
			// end-of-frame coroutines and queued destroys; Unity's FixedUpdate, physics and
			// rendering steps have no counterpart.
			SceneManagement.SceneManager.LoadPending();
			for (int i = delayed.Count - 1; i >= 0; i--)
				if (delayed[i].Value <= Time.time)
				{
					Object o = delayed[i].Key;
					delayed.RemoveAt(i);
					Object.Destroy(o);
				}
			foreach (MonoBehaviour mb in Behaviours())
				if (mb.awoken && mb.en && !mb.started && !mb.destroyed && mb.go.RunsMessages)
				{
					mb.started = true;
					Call(mb, "Start");
				}
			foreach (MonoBehaviour mb in Behaviours())
				if (mb.started && mb.en && !mb.destroyed && mb.go.RunsMessages) Call(mb, "Update");
			Coroutines.Run(false);
			foreach (MonoBehaviour mb in Behaviours())
				if (mb.started && mb.en && !mb.destroyed && mb.go.RunsMessages) Call(mb, "LateUpdate");
			Coroutines.Run(true);
			ProcessDestroys();
		}

		// ---- destroy ----

		internal static void QueueDestroy(Object o) { destroyQueue.Add(o); }
		internal static void DestroyLater(Object o, float time) { delayed.Add(new KeyValuePair<Object, float>(o, time)); }

		static void ProcessDestroys()
		{
			while (destroyQueue.Count > 0)
			{
				Object[] q = destroyQueue.ToArray();
				destroyQueue.Clear();
				foreach (Object o in q) DestroyNow(o);
			}
			all.RemoveAll(g => g.destroyed);
		}

		// OnDisable, then OnDestroy, run on the whole hierarchy before any of it compares equal to null.
		internal static void DestroyNow(Object o)
		{
			if (o.destroyed) return;
			Component comp = o as Component;
			if (comp is Transform) { Debug.LogError("Destroying the transform component is not allowed."); return; }
			if (comp != null)
			{
				Disable(comp as MonoBehaviour);
				DestroyMessage(comp as MonoBehaviour);
				comp.destroyed = true;
				comp.go.components.Remove(comp);
				return;
			}
			GameObject g = o as GameObject;
			if (g == null) { o.destroyed = true; return; }
			List<Component> parts = new List<Component>();
			foreach (Transform t in g.transform.GetComponentsInChildren<Transform>(true))
			{
				t.gameObject.destroyPending = true;
				parts.AddRange(t.gameObject.components);
			}
			foreach (Component c in parts) Disable(c as MonoBehaviour);
			foreach (Component c in parts) DestroyMessage(c as MonoBehaviour);
			if (g.transform.parentT != null) g.transform.parentT.children.Remove(g.transform);
			g.transform.parentT = null;
			foreach (Component c in parts)
			{
				c.destroyed = true;
				c.go.destroyed = true;
			}
		}

		static void Disable(MonoBehaviour mb)
		{
			if (mb != null && mb.onEnabled) { mb.onEnabled = false; Call(mb, "OnDisable"); }
		}

		static void DestroyMessage(MonoBehaviour mb)
		{
			if (mb == null) return;
			if (mb.awoken) Call(mb, "OnDestroy");
			Coroutines.StopAll(mb);
		}

		// ---- scenes ----

		internal static void DestroyScene()
		{
			foreach (GameObject g in Objects())
				if (g.transform.parent == null && !g.persistent && !g.isPrefab) DestroyNow(g);
			all.RemoveAll(g => g.destroyed);
		}

		internal static void Build(Action build)
		{
			deferDepth++;
			try { build(); }
			catch (Exception e) { Debug.LogException(e); }
			finally { deferDepth--; }
			if (deferDepth == 0)
				foreach (GameObject g in Objects()) if (!g.destroyed) RefreshSelf(g);
		}
	}

	// Instantiate: clones a hierarchy and points references inside it at the clone.
	internal static class Cloner
	{
		internal static Object Clone(Object original, Transform parent, bool placed, Vector3 position, Quaternion rotation)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcGo = original is GameObject ? (GameObject)original : original is Component ? ((Component)original).gameObject : null;
			if (srcGo == null)
			{
				// Any other Object is copied shallowly, so its reference fields, lists included,
				// are shared with the original; Unity's Instantiate copies its serialized data
				// into new lists and objects.
				Object copy = (Object)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(original, null);
				copy.name = original.name + "(Clone)";
				return copy;
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			EngineLoop.deferDepth++;
			GameObject clone;
			try
			{
				clone = CloneTree(srcGo, map);
				foreach (KeyValuePair<Object, Object> kv in map)
					if (kv.Key is Component && !(kv.Key is Transform)) CopyFields((Component)kv.Key, (Component)kv.Value, map);
				clone.name = srcGo.name + "(Clone)";
				// With a parent, the clone keeps its local position and rotation even when placed
				// is true; Unity's Instantiate with a position, a rotation and a parent puts the
				// clone at that world pose.
				if (parent != null) clone.transform.SetParent(parent, false);
				else if (placed) { clone.transform.position = position; clone.transform.rotation = rotation; }
				else { clone.transform.position = srcGo.transform.position; clone.transform.rotation = srcGo.transform.rotation; }
			}
			finally { EngineLoop.deferDepth--; }
			EngineLoop.Refresh(clone, true);
			return original is GameObject ? clone : map[original];
		}

		static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
		{
			GameObject g = new GameObject(src.name, src.transform is RectTransform);
			g.tag = src.tag; g.layer = src.layer; g.self = src.self;
			g.transform.CopyFrom(src.transform);
			map[src] = g;
			map[src.transform] = g.transform;
			foreach (Component c in src.components)
			{
				if (c is Transform || c.destroyed) continue;
				Component n = (Component)Activator.CreateInstance(c.GetType(), true);
				n.go = g;
				g.components.Add(n);
				Behaviour b = c as Behaviour;
				if (b != null) ((Behaviour)n).en = b.en;
				map[c] = n;
			}
			foreach (Transform t in src.transform.children)
			{
				if (t.destroyed) continue;
				GameObject child = CloneTree(t.gameObject, map);
				child.transform.parentT = g.transform;
				g.transform.children.Add(child.transform);
			}
			return g;
		}

		static bool IsEngineBase(Type t)
		{
			return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(object);
		}

		// Engine stand-in types copy all their state; the game's classes copy what Unity serializes.
		static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
		{
			bool engine = src.GetType().Assembly == typeof(Object).Assembly;
			for (Type t = src.GetType(); !IsEngineBase(t); t = t.BaseType)
			{
				bool engineType = engine || t.Assembly == typeof(Object).Assembly;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly && !engineType) continue;
					if (!engineType && !Serialized(f)) continue;
					f.SetValue(dst, Copy(f.GetValue(src), map, 0));
				}
			}
		}

		static bool Serialized(FieldInfo f)
		{
			if (f.IsNotSerialized) return false;
			if (!f.IsPublic && f.GetCustomAttribute(typeof(SerializeField)) == null) return false;
			return SerializableType(f.FieldType);
		}

		static bool SerializableType(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return SerializableType(t.GetElementType());
			if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>) && SerializableType(t.GetGenericArguments()[0]);
			if (typeof(Delegate).IsAssignableFrom(t)) return false;
			if (t.IsValueType) return true;
			return t.IsSerializable || t.Assembly == typeof(Object).Assembly;
		}

		static object Copy(object v, Dictionary<Object, Object> map, int depth)
		{
			// A null reference stays null here; Unity's serializer gives a null field of a
			// serializable class type a new instance when it copies.
			if (v == null || v is string || v is Delegate || v is YieldInstruction || v is IEnumerator || v.GetType().IsValueType || v is Type) return v;
			Object o = v as Object;
			if (o != null)
			{
				Object m;
				return map.TryGetValue(o, out m) ? m : o;
			}
			if (depth > 8) return v;
			Array a = v as Array;
			if (a != null)
			{
				Array n = (Array)a.Clone();
				if (a.Rank == 1) for (int i = 0; i < n.Length; i++) n.SetValue(Copy(a.GetValue(i), map, depth + 1), i);
				return n;
			}
			Type t = v.GetType();
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList src = (IList)v, n = (IList)Activator.CreateInstance(t);
				foreach (object e in src) n.Add(Copy(e, map, depth + 1));
				return n;
			}
			if (t.IsSerializable && t.Namespace != null && t.Namespace.StartsWith("System")) return v;
			if (t.IsSerializable || (t.Assembly == typeof(Object).Assembly && t.Namespace != null && t.Namespace.StartsWith("UnityEngine")))
			{
				// Every field of a nested serializable object is copied, private and NonSerialized
				// ones too, where Unity carries over only the fields it serializes.
				object n = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(v, null);
				for (Type bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
					foreach (FieldInfo f in bt.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						f.SetValue(n, Copy(f.GetValue(v), map, depth + 1));
				return n;
			}
			return v;
		}
	}
}
