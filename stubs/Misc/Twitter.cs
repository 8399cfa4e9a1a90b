// Stand-in for the Twitter sign-in API for Unity (namespace Twitter: OAuth 1.0a PIN flow as
// coroutines). There is no Twitter here: the request token is made locally, the authorization page
// is only "opened" (Application.OpenURL prints it), and any non-empty PIN signs in the setting
// API.StandInUser, whose access token is "tw:" + that user (the game server stand-in derives the
// Twitter id from it).
using System;
using System.Collections;
using UnityEngine;

namespace Twitter
{
	public class RequestTokenResponse
	{
		public string Token;
		public string TokenSecret;
	}

	public class AccessTokenResponse
	{
		public string Token;
		public string TokenSecret;
	}

	public delegate void RequestTokenCallback(bool success, RequestTokenResponse response);

	public delegate void AccessTokenCallback(bool success, AccessTokenResponse response);

	public static class API
	{
		/// <summary>
		/// Stand-in only: who signs in when a PIN is entered.
		/// </summary>
		public static string StandInUser = "twitter-player";

		private const string AuthorizeURL = "https://api.twitter.com/oauth/authorize?oauth_token=";

		public static IEnumerator GetRequestToken(string consumerKey, string consumerSecret, RequestTokenCallback callback)
		{
			yield return null;
			RequestTokenResponse response = new RequestTokenResponse();
			response.Token = Guid.NewGuid().ToString("N");
			response.TokenSecret = Guid.NewGuid().ToString("N");
			callback(true, response);
		}

		public static void OpenAuthorizationPage(string requestToken)
		{
			Application.OpenURL(AuthorizeURL + requestToken);
		}

		public static IEnumerator GetAccessToken(string consumerKey, string consumerSecret, string requestToken, string pin, AccessTokenCallback callback)
		{
			yield return null;
			if (string.IsNullOrEmpty(pin) || string.IsNullOrEmpty(requestToken) || string.IsNullOrEmpty(StandInUser))
			{
				callback(false, null);
				yield break;
			}
			AccessTokenResponse response = new AccessTokenResponse();
			response.Token = "tw:" + StandInUser;
			response.TokenSecret = Guid.NewGuid().ToString("N");
			callback(true, response);
		}
	}
}
