// Stand-in for the Unity engine: coroutines and yield instructions.
// For the assets helper (WWW, ResourceRequest, AsyncOperation ...): a coroutine that yields an object waits
// until it is done if the object implements UnityEngine.IStandInAwaitable (IsDone), or if it is a
// CustomYieldInstruction (keepWaiting), or if it has a bool property "isDone" / "keepWaiting" (by reflection).
// Anything else waits one frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	// Stand-in only: what a coroutine can wait on until it is done.
	public interface IStandInAwaitable
	{
		bool IsDone { get; }
	}

	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public void Reset() { }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator Routine;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal bool done, waiting, waitSetAtEnd;
		internal object wait;
		internal int waitFrame;
		internal float waitUntil;
	}

	internal static class Coroutines
	{
		static readonly List<Coroutine> running = new List<Coroutine>();

		internal static void Clear() { running.Clear(); }

		internal static Coroutine Start(MonoBehaviour mb, IEnumerator routine)
		{
			if (routine == null) { Debug.LogError("StartCoroutine: the routine is null"); return null; }
			if (mb.destroyed || mb.go == null || !mb.go.RunsMessages)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + (mb.go != null ? mb.go.name : "") + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine { owner = mb, Routine = routine };
			c.stack.Push(routine);
			running.Add(c);
			Advance(c, false);
			return c;
		}

		internal static void Stop(MonoBehaviour mb, Predicate<Coroutine> which)
		{
			foreach (Coroutine c in running.ToArray())
				if (ReferenceEquals(c.owner, mb) && which(c)) Finish(c);
		}

		internal static void StopAll(MonoBehaviour mb) { Stop(mb, c => true); }

		static void Finish(Coroutine c)
		{
			c.done = true;
			c.stack.Clear();
			running.Remove(c);
		}

		internal static void Run(bool endOfFrame)
		{
			foreach (Coroutine c in running.ToArray())
				if (!c.done) Advance(c, endOfFrame);
		}

		static bool Ready(Coroutine c, bool endOfFrame)
		{
			if (!c.waiting) return true;
			object w = c.wait;
			if (w is WaitForEndOfFrame) return endOfFrame && (Time.frameCount > c.waitFrame || !c.waitSetAtEnd);
			if (w is Coroutine) return ((Coroutine)w).done;
			IStandInAwaitable a = w as IStandInAwaitable;
			if (a != null) return a.IsDone;
			if (Time.frameCount <= c.waitFrame) return false;
			if (w is WaitForSeconds) return Time.time >= c.waitUntil;
			if (w != null && !(w is YieldInstruction))
			{
				PropertyInfo p = w.GetType().GetProperty("isDone") ?? w.GetType().GetProperty("keepWaiting");
				if (p != null && p.PropertyType == typeof(bool))
				{
					bool v = (bool)p.GetValue(w, null);
					return p.Name == "isDone" ? v : !v;
				}
			}
			return true;
		}

		static void Advance(Coroutine c, bool endOfFrame)
		{
			while (!c.done)
			{
				if (c.owner.destroyed || !c.owner.go.RunsMessages) { Finish(c); return; }
				if (!Ready(c, endOfFrame)) return;
				c.waiting = false;
				IEnumerator top = c.stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); }
				catch (Exception e)
				{
					Debug.LogException(e);
					Finish(c);
					return;
				}
				if (c.done) return;
				if (!moved)
				{
					c.stack.Pop();
					if (c.stack.Count == 0) { Finish(c); return; }
					continue;
				}
				object y = top.Current;
				IEnumerator nested = y as IEnumerator;
				if (nested != null) { c.stack.Push(nested); continue; }
				c.waiting = true;
				c.wait = y;
				c.waitFrame = Time.frameCount;
				c.waitSetAtEnd = endOfFrame;
				WaitForSeconds s = y as WaitForSeconds;
				if (s != null) c.waitUntil = Time.time + s.seconds;
				return;
			}
		}
	}
}
