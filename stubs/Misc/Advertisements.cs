// Stand-in for Unity Ads (UnityEngine.Advertisements). There is no ad network here: Initialize
// makes the service ready a moment later, and Show "plays" a video (announced in the log) that
// lasts a few seconds of game time, then answers the result callback with Finished.
using System;
using StandIns;

namespace UnityEngine.Advertisements
{
	public enum ShowResult
	{
		Failed,
		Skipped,
		Finished
	}

	public class ShowOptions
	{
		public Action<ShowResult> resultCallback { get; set; }
	}

	public static class Advertisement
	{
		/// <summary>
		/// Stand-in only: game seconds from Initialize until an ad is ready, and the length of a video.
		/// </summary>
		public static float StandInLoadTime = 1f;
		public static float StandInVideoLength = 3f;

		// The service's state lasts as long as the engine session (StandInLater's generation).
		private static int initializedIn = -1;
		private static int showingIn = -1;

		public static bool isSupported
		{
			get { return true; }
		}

		public static bool isInitialized
		{
			get { return StandInLater.Alive(initializedIn); }
		}

		public static void Initialize(string gameId, bool testMode)
		{
			StandInLater.Run(StandInLoadTime, () =>
			{
				initializedIn = StandInLater.Generation;
			});
		}

		public static bool IsReady()
		{
			return isInitialized && !StandInLater.Alive(showingIn);
		}

		public static void Show(string placementId, ShowOptions options)
		{
			Action<ShowResult> callback = options != null ? options.resultCallback : null;
			if (!IsReady())
			{
				StandInLater.Run(0f, () =>
				{
					if (callback != null)
					{
						callback(ShowResult.Failed);
					}
				});
				return;
			}
			Debug.Log("Advertisement: a video ad is playing (" + StandInVideoLength + " s)");
			showingIn = StandInLater.Run(StandInVideoLength, () =>
			{
				showingIn = -1;
				Debug.Log("Advertisement: the video ad has finished");
				if (callback != null)
				{
					callback(ShowResult.Finished);
				}
			});
		}
	}
}
