/*
 * Base message box: Show(header, text) stores the strings, hides the activity indicator and lets
 * the virtual Show write them into whichever Text fields are set. Close runs the onClosed event
 * set by the controller, or else asks the controller to fade the box out. The four protected
 * events reopen the sign-up, welcome, login or profile box, and subclasses can pass them as a
 * close callback to return to a dialog after a notice.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;

public class UIMessageBox : MonoBehaviour {
    public Text headerText;
    public Text messageText;
    public RectTransform activityIndicator;

	/// <summary>
	/// When true, Escape does nothing; Close still works.
	/// </summary>
	public bool cantClose;

	/// <summary>
	/// The controller assigns this on every show, so a null there clears the previous callback.
	/// </summary>
	[System.NonSerialized]
	public UnityEvent onClosed;
	[System.NonSerialized]
	public UITransition transition;

	protected UnityEvent showSignUpEvent = new UnityEvent();
	protected UnityEvent showWelcomeEvent = new UnityEvent();
	protected UnityEvent showLoginEvent = new UnityEvent();
    protected UnityEvent showProfileEvent = new UnityEvent();

    protected Dictionary<string, object> param = new Dictionary<string, object>();


    private string header = string.Empty;
    private string message = string.Empty;


	/// <summary>
	/// Runs on first activation, so transition is only set once the box has been active.
	/// </summary>
	private void Awake() {
		transition = GetComponent<UITransition>();

		ShowActivityIndicator(false);

		showSignUpEvent.AddListener(ShowSignUpInstanly);
		showWelcomeEvent.AddListener(ShowWelcomeInstanly);
		showLoginEvent.AddListener(ShowLoginInstanly);
        showProfileEvent.AddListener(ShowProfileInstanly);
    }

    private void OnDestroy() {
        showSignUpEvent.RemoveAllListeners();
        showWelcomeEvent.RemoveAllListeners();
        showLoginEvent.RemoveAllListeners();
        showProfileEvent.RemoveAllListeners();
    }

    public void Show(string headerText, string messageText) {
        ShowActivityIndicator(false);

        header = headerText;
        message = messageText;

        Show();
    }

    protected virtual void Show() {
        if (headerText != null) {
            headerText.text = header;
        }
        if (messageText != null) {
            messageText.text = message;
        }
    }

    public virtual void Close() {
		if (onClosed != null) {
			onClosed.Invoke();
		} else {
            UIMessageBoxController.instance.FadeOutCurrentMessageBox();
        }
    }

    public virtual void OnButonClose() {
        Close();
    }

	protected void Update() {
		Think();
	}

	public virtual void Think() {
		// All four conditions must hold: Escape was released this frame, the screen lock is up,
		// input is not locked mid-fade, and the box is closable.
		if (Input.GetKeyUp(KeyCode.Escape) && UIMessageBoxController.instance.IsMessageBoxShowed() && !UILockScreen.instance.IsLocked() && !cantClose) {
			CancelMessageBox();
		}
	}

	public virtual void CancelMessageBox() {
        Close();
    }

	protected virtual void ShowActivityIndicator(bool state) {
		if (activityIndicator != null) {
			activityIndicator.gameObject.SetActive(state);
		}
    }

	private void ShowSignUpInstanly() {
		UIMessageBoxController.instance.ShowSignUp();
	}

	private void ShowWelcomeInstanly() {
		UIMessageBoxController.instance.ShowWelcome();
	}

	private void ShowLoginInstanly() {
		UIMessageBoxController.instance.ShowLogin();
	}

	public virtual void FadeOut(float fadeTime) {
		// Skips when there is no transition or a fade is already running, so a second call does
		// not restart the fade.
		if (transition != null && !transition.IsInFade()) {
			transition.FadeOut(fadeTime);
		}
	}

	public virtual void FadeIn(float fadeTime) {
		if (transition != null && !transition.IsInFade()) {
			transition.FadeIn(fadeTime);
		}
	}

    public void SetParam(Dictionary<string, object> parameters) {
        param = parameters;
    }

    private void ShowProfileInstanly() {
        UIMessageBoxController.instance.ShowProfile();
    }

    /// <summary>
    /// Only the presence of the key counts; a value of false still means overLock.
    /// </summary>
    public bool IsOverLock() {
        return param != null && param.ContainsKey("overLock");
    }
}
