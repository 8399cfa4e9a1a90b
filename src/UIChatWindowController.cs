/*
 * Shows a speech bubble with a localized chatter phrase. When the bubble is hidden,
 * ShowChatMessage pops it in and schedules a sound at +0.3 s and a fade at +3 s. Update polls both
 * timestamps, and the fade drives FadeChatUpdate on the image and text alpha, then ends in
 * QuickHide, which deactivates the bubble. If the bubble is already visible, only the text changes
 * and the running timers are kept.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.VR.WSA;

public class UIChatWindowController : MonoBehaviour {
	public RectTransform chatWindow;
	public Text chatText;
	public bool isMirrored;

	private float fadeTime = 0f;
	private float soundTime = 0f;
	private Image chatWindowImage;

	void Start () {
		
	}

	void Update () {
		if (fadeTime != 0f && fadeTime <= Time.time)
		{
			iTween.ValueTo(gameObject, iTween.Hash(
				"from", 1f,
				"to", 0f,
				"time", 0.6f,
				"onupdatetarget", gameObject, "onupdate", "FadeChatUpdate", "oncompletetarget", gameObject, "oncomplete", "QuickHide"
			));

			fadeTime = 0f;
		}

		if (soundTime != 0f && soundTime <= Time.time)
		{
			LevelController.instance.PlaySound_ChatMessage();
			soundTime = 0f;
		}
	}

	public void FadeChatUpdate(float alphaValue)
	{
		if (chatWindowImage != null)
		{
			Color newColor = chatWindowImage.color;
			newColor.a = alphaValue;
			chatWindowImage.color = newColor;
		}
		if (chatText != null)
		{
			Color newColor = chatText.color;
			newColor.a = alphaValue;
			chatText.color = newColor;
		}
	}

	public void ShowChatMessage(int id)
	{
		// Ids of zero or below show nothing.
		if (id <= 0 || chatWindow == null || chatText == null)
		{
			return;
		}

		if (chatWindowImage == null)
		{
			chatWindowImage = chatWindow.GetComponent<Image>();
		}

		// Alpha is reset to 1 because a previous fade leaves both the image and the text
		// transparent.
		if (!chatWindow.gameObject.activeSelf)
		{
			if (chatWindowImage != null)
			{
				Color newColor = Color.white;
				newColor.a = 1f;
				chatWindowImage.color = newColor;
			}
			if (chatText != null)
			{
				Color newColor = Color.black;
				newColor.a = 1f;
				chatText.color = newColor;
			}

			chatWindow.localScale = new Vector3(0f, 0f, 1f);
			chatWindow.gameObject.SetActive(true);
			chatText.text = LocalizationController.GetText(string.Format("Chatter.{0}", id));
			float animateScale = 1f;
			// A mirrored bubble animates to an x scale of -1, which flips it horizontally.
			if (isMirrored)
			{
				animateScale = -1f;
			}
			iTween.ScaleTo(gameObject, iTween.Hash(
				"x", animateScale,
				"y", 1f,
				"time", 0.6f,
				"easeType", "easeInOutQuad"
			));
			soundTime = Time.time + 0.3f;
			fadeTime = Time.time + 3f;
		}
		else
		{
			chatText.text = LocalizationController.GetText(string.Format("Chatter.{0}", id));
		}
	}

	public void QuickHide()
	{
		if (chatWindow == null)
		{
			return;
		}
		
		chatWindow.gameObject.SetActive(false);
	}

	private void OnDestroy() {
		iTween.Stop(gameObject);
	}
}
