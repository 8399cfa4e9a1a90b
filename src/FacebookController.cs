using UnityEngine;
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine.Events;

/// <summary>
/// Signs the player in with Facebook: the Facebook SDK gives an access token, and
/// User.UserFacebookLogin hands it to GameSparks, which opens the session.
/// </summary>
public class FacebookController : MonoBehaviour
{
	/// <summary>
	/// Set in Awake, like the other controllers of the Boot scene.
	/// </summary>
	public static FacebookController instance = null;

	/// <summary>
	/// Permissions asked for at sign-in.
	/// </summary>
	private static readonly List<string> readPermissions = new List<string>() { "public_profile", "email" };

	/// <summary>
	/// Set when LogIn is called before the SDK has finished initializing; the sign-in then starts
	/// from OnInitComplete.
	/// </summary>
	private bool loginAfterInit = false;

	private UnityEvent showWelcomeEvent = new UnityEvent();

	void Awake()
	{
		instance = this;
		if (!FB.IsInitialized)
		{
			FB.Init(OnInitComplete);
		}
	}

	void Start()
	{
		showWelcomeEvent.AddListener(ShowWelcomeInstanly);
	}

	void OnDestroy()
	{
		showWelcomeEvent.RemoveAllListeners();
	}

	public void LogIn()
	{
		if (!FB.IsInitialized)
		{
			loginAfterInit = true;
			return;
		}
		FB.LogInWithReadPermissions(readPermissions, OnLoginResult);
	}

	/// <summary>
	/// Forgets the Facebook sign-in, so the next LogIn asks again.
	/// </summary>
	public void Logout()
	{
		loginAfterInit = false;
		if (FB.IsInitialized && FB.IsLoggedIn)
		{
			FB.LogOut();
		}
	}

	private void OnInitComplete()
	{
		if (loginAfterInit)
		{
			loginAfterInit = false;
			FB.LogInWithReadPermissions(readPermissions, OnLoginResult);
		}
	}

	private void OnLoginResult(ILoginResult result)
	{
		if (result == null || !string.IsNullOrEmpty(result.Error) || (!result.Cancelled && result.AccessToken == null))
		{
			Debug.LogError("Facebook login failed: " + (result == null ? "no result" : result.Error));
			UIMessageBoxController.instance.ShowStandart(LocalizationController.GetText("Error"),
				LocalizationController.GetText("Login.MessageBox.SocialFailed"), showWelcomeEvent);
			return;
		}
		if (result.Cancelled)
		{
			// The welcome box is still open, so a cancelled sign-in simply leaves the player there.
			Debug.Log("Facebook login cancelled");
			return;
		}
		User.instance.UserFacebookLogin(result.AccessToken.TokenString);
	}

	private void ShowWelcomeInstanly()
	{
		UIMessageBoxController.instance.ShowWelcome();
	}
}
