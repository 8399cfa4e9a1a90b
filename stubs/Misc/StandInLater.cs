// Shared by the service stand-ins in this folder (Facebook, Unity Ads, Unity IAP): runs their
// answers on a later frame after a delay of game time, as the real services answer asynchronously.
// A hidden persistent object carries it; when the engine is reset the object and its pending
// answers go with it.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace StandIns
{
	internal class StandInLater : MonoBehaviour
	{
		private struct Pending
		{
			public float due;
			public Action action;
		}

		private static StandInLater runner;
		private static int generation;
		private readonly List<Pending> incoming = new List<Pending>();
		private readonly List<Pending> waiting = new List<Pending>();

		/// <summary>
		/// Runs action on a frame after this one, once delay seconds of game time have passed.
		/// Returns the runner's generation: state a service ties to it lives until the engine is reset.
		/// </summary>
		public static int Run(float delay, Action action)
		{
			if (runner == null)
			{
				GameObject holder = new GameObject("StandInServices");
				DontDestroyOnLoad(holder);
				runner = holder.AddComponent<StandInLater>();
				generation++;
			}
			Pending item = new Pending();
			item.due = Time.time + delay;
			item.action = action;
			runner.incoming.Add(item);
			return generation;
		}

		/// <summary>
		/// The generation of the runner now running (valid inside a Run action).
		/// </summary>
		public static int Generation
		{
			get { return generation; }
		}

		/// <summary>
		/// Whether the runner of that generation still runs (the engine has not been reset since).
		/// </summary>
		public static bool Alive(int runGeneration)
		{
			return runner != null && runGeneration == generation;
		}

		void Update()
		{
			List<Pending> due = new List<Pending>();
			for (int i = 0; i < waiting.Count; i++)
			{
				if (waiting[i].due <= Time.time)
				{
					due.Add(waiting[i]);
					waiting.RemoveAt(i);
					i--;
				}
			}
			// What was asked for during this frame waits for the next one at least.
			waiting.AddRange(incoming);
			incoming.Clear();
			foreach (Pending item in due)
			{
				try
				{
					item.action();
				}
				catch (Exception e)
				{
					Debug.LogError(e.ToString());
				}
			}
		}
	}
}
