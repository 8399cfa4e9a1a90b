// Stand-in for the Facebook SDK for Unity (Facebook.Unity): sign-in only. There is no Facebook here:
// the person who signs in is the setting FB.StandInUser, and the access token is "fb:" + that user,
// from which the game server stand-in derives the Facebook id. Answers come on a later frame.
using System.Collections.Generic;
using StandIns;

namespace Facebook.Unity
{
	public delegate void InitDelegate();

	public delegate void FacebookDelegate<T>(T result);

	public interface ILoginResult
	{
		string Error { get; }
		bool Cancelled { get; }
		AccessToken AccessToken { get; }
	}

	public class AccessToken
	{
		public static AccessToken CurrentAccessToken { get; internal set; }

		public string TokenString { get; private set; }
		public string UserId { get; private set; }

		internal AccessToken(string tokenString, string userId)
		{
			TokenString = tokenString;
			UserId = userId;
		}
	}

	internal class LoginResult : ILoginResult
	{
		public string Error { get; set; }
		public bool Cancelled { get; set; }
		public AccessToken AccessToken { get; set; }
	}

	public static class FB
	{
		/// <summary>
		/// Stand-in only: who signs in (host option --facebook-user). Empty: the sign-in is cancelled.
		/// </summary>
		public static string StandInUser = "facebook-player";

		public static bool IsInitialized { get; private set; }

		public static bool IsLoggedIn
		{
			get { return AccessToken.CurrentAccessToken != null; }
		}

		public static void Init(InitDelegate onInitComplete)
		{
			StandInLater.Run(0f, () =>
			{
				IsInitialized = true;
				if (onInitComplete != null)
				{
					onInitComplete();
				}
			});
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			string user = StandInUser;
			StandInLater.Run(0.5f, () =>
			{
				LoginResult result = new LoginResult();
				if (!IsInitialized)
				{
					result.Error = "FB.Init has not been called";
				}
				else if (string.IsNullOrEmpty(user))
				{
					result.Cancelled = true;
				}
				else
				{
					result.AccessToken = new AccessToken("fb:" + user, user);
					AccessToken.CurrentAccessToken = result.AccessToken;
				}
				if (callback != null)
				{
					callback(result);
				}
			});
		}

		public static void LogOut()
		{
			AccessToken.CurrentAccessToken = null;
		}
	}
}
