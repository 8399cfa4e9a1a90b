// Stand-in for the Unity engine: UnityEngine.Events (UnityEvent, UnityEvent<T0>, UnityAction).
// Listeners added with AddListener live only on that event object: Instantiate does not copy them (as in Unity).
// Persistent listeners (stand-in only: what the inspector wires) are serialized data: Instantiate copies them and
// points their target at the clone when the target is inside the cloned hierarchy.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	// Stand-in only: one inspector-wired call: target object, method name and, when given, a fixed argument.
	[Serializable]
	public class PersistentCall
	{
		public Object target;
		public string methodName;
		public object argument;
		public bool hasArgument;
	}

	[Serializable]
	public abstract class UnityEventBase
	{
		// Runtime listeners are kept outside the object, so a clone made by Instantiate starts without them.
		static readonly ConditionalWeakTable<UnityEventBase, List<Delegate>> runtimeCalls = new ConditionalWeakTable<UnityEventBase, List<Delegate>>();

		public List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

		List<Delegate> Calls { get { return runtimeCalls.GetOrCreateValue(this); } }

		protected void AddCall(Delegate call) { if (call != null) Calls.Add(call); }
		protected void RemoveCall(Delegate call) { Calls.RemoveAll(d => d.Equals(call)); }

		// Removes the listeners added from code; persistent ones stay (as in Unity).
		public void RemoveAllListeners() { Calls.Clear(); }

		public int GetPersistentEventCount() { return m_PersistentCalls.Count; }

		// Stand-in only: wires target.methodName() (or methodName(dynamic argument) for UnityEvent<T0>) like the inspector.
		public void AddPersistentListener(Object target, string methodName)
		{
			AddPersistent(target, methodName, null, false);
		}

		// Stand-in only: wires target.methodName(argument) with a fixed argument (int, float, string, bool, Object).
		public void AddPersistentListener(Object target, string methodName, object argument)
		{
			AddPersistent(target, methodName, argument, true);
		}

		void AddPersistent(Object target, string methodName, object argument, bool hasArgument)
		{
			if (target == null) throw new ArgumentNullException("target");
			PersistentCall call = new PersistentCall { target = target, methodName = methodName, argument = argument, hasArgument = hasArgument };
			object[] args;
			if (FindMethod(call, null, out args) == null)
				throw new ArgumentException("No method " + methodName + " on " + target.GetType().Name + " for a persistent listener");
			m_PersistentCalls.Add(call);
		}

		MethodInfo FindMethod(PersistentCall call, object[] dynamicArgs, out object[] args)
		{
			Type dynType = DynamicArgumentType();
			args = null;
			MethodInfo noArg = null;
			for (Type t = call.target.GetType(); t != null; t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name != call.methodName) continue;
					ParameterInfo[] ps = m.GetParameters();
					if (ps.Length == 0)
					{
						if (noArg == null) noArg = m;
					}
					else if (ps.Length == 1 && call.hasArgument)
					{
						if (call.argument == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(call.argument))
						{
							args = new object[] { call.argument };
							return m;
						}
					}
					else if (ps.Length == 1 && dynType != null && ps[0].ParameterType.IsAssignableFrom(dynType))
					{
						args = dynamicArgs;
						return m;
					}
				}
			}
			return call.hasArgument ? null : noArg;
		}

		protected virtual Type DynamicArgumentType() { return null; }

		// Persistent calls first, then the runtime ones, over copies (listeners added during Invoke run next time).
		protected void InvokeAll(object[] dynamicArgs, Action<Delegate> runtimeInvoke)
		{
			foreach (PersistentCall call in m_PersistentCalls.ToArray())
			{
				if (call.target == null) continue;
				object[] args;
				MethodInfo m = FindMethod(call, dynamicArgs, out args);
				if (m == null)
				{
					Debug.LogError("Persistent listener " + call.methodName + " not found on " + call.target.name);
					continue;
				}
				try { m.Invoke(call.target, args); }
				catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
			}
			foreach (Delegate d in Calls.ToArray()) runtimeInvoke(d);
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { AddCall(call); }
		public void RemoveListener(UnityAction call) { RemoveCall(call); }
		public void Invoke() { InvokeAll(null, d => ((UnityAction)d)()); }
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { AddCall(call); }
		public void RemoveListener(UnityAction<T0> call) { RemoveCall(call); }
		public void Invoke(T0 arg0) { InvokeAll(new object[] { arg0 }, d => ((UnityAction<T0>)d)(arg0)); }
		protected override Type DynamicArgumentType() { return typeof(T0); }
	}
}
