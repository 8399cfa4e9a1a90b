/*
 * Signs a user in to Twitter through the PIN flow. LogIn requests a token with key1 and key2 and
 * shows the PIN box, and the callback stores that token and opens the authorization page.
 * ProcessPIN trades the token and the entered PIN for access credentials, which go to User. On
 * failure an error box appears, and its event opens sign-up.
 */
using UnityEngine;

using Twitter;
using UnityEngine.Events;
using CodeStage.AntiCheat.ObscuredTypes;

public class TwitterController : MonoBehaviour {

    public static TwitterController instance = null;

    public ObscuredString key1 = string.Empty;
    public ObscuredString key2 = string.Empty;

    private string userToken = string.Empty;

    private UnityEvent showSignUpEvent = new UnityEvent();

        // Use this for initialization
    void Awake()
    {
        // The instance that woke last is the one other code reaches.
        instance = this;
    }

	void Start ()
    {
        // Added once here and removed in OnDestroy; the failure message box raises it.
        showSignUpEvent.AddListener(ShowSignUpInstanly);
	}

    void OnDestroy()
    {
        showSignUpEvent.RemoveAllListeners();
    }

	public void LogIn()
    {
        StartCoroutine(Twitter.API.GetRequestToken(key1, key2, new Twitter.RequestTokenCallback(this.OnRequestTokenCallback)));
        UIMessageBoxController.instance.ShowTwitterPIN();
	}

    void OnRequestTokenCallback(bool success, Twitter.RequestTokenResponse response)
    {
        if (success)
        {
            userToken = response.Token;
            Twitter.API.OpenAuthorizationPage(userToken);
        }
        else
        {
            Debug.LogError("OnRequestTokenCallback - failed!");
        }
    }

    public void ProcessPIN(string pin)
    {
        // Relies on OnRequestTokenCallback having stored userToken; before that an empty token is
        // sent.
        StartCoroutine(Twitter.API.GetAccessToken(key1, key2, userToken, pin, new Twitter.AccessTokenCallback(this.OnAccessTokenCallback)));
    }

    void OnAccessTokenCallback(bool success, Twitter.AccessTokenResponse response)
    {
        if (success)
        {
            User.instance.UserTwitterLogin(response.TokenSecret, response.Token);
        }
        else
        {
            UIMessageBoxController.instance.ShowStandart(LocalizationController.GetText("Error"),
                LocalizationController.GetText("Login.MessageBox.SocialFailed"), showSignUpEvent);
        }
    }

    private void ShowSignUpInstanly()
    {
        UIMessageBoxController.instance.ShowSignUp();
    }
}
