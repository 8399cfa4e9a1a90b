/*
 * Pops up the in-game chat phrase picker and schedules what happens after a pick. ShowChatSelector
 * fills up to Utils.CHAT_INGAME_COUNT buttons from the user's chatter list, then scales and fades
 * the panel in. onButtonClick and OnHide only set timestamps, and Update polls them each frame to
 * scale the panel out, send the chosen phrase through LevelController and later re-enable input. A
 * timestamp of zero means nothing is pending.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.VR.WSA;

public class UIChatSelectorController : MonoBehaviour {
	public RectTransform chatSelectorObject;
	public Text[] ButtonTexts = null;
	public Button[] ButtonObjects = null;
	public Button AvatarButton;
	public RectTransform bottomImage;

	private int selectedId = 0;
	private float ScaleDownAnimateStartTime = 0f;
	private float ShowSelfMessageStartTime = 0f;
	private float EnableStartTime = 0f;
	private CanvasGroup chatSelectorGroup = null;
	private bool isOpened = false;

	void Start () {
		
	}

	void Update () {
		// Each timer fires once and is reset to zero, so its tween starts only a single time.
		if (ScaleDownAnimateStartTime != 0f && ScaleDownAnimateStartTime <= Time.time)
		{
			iTween.ScaleTo(gameObject, iTween.Hash(
				"x", 0f,
				"y", 0f,
				"time", 0.15f,
				"easeType", "easeInOutQuad"
			));
			iTween.ValueTo(gameObject, iTween.Hash(
				"from", 1f,
				"to", 0f,
				"time", 0.1f,
				"onupdatetarget", gameObject, "onupdate", "FadeUpdate"
			));
			ScaleDownAnimateStartTime = 0f;
		}

		if (ShowSelfMessageStartTime != 0f && ShowSelfMessageStartTime <= Time.time)
		{
			ShowSelfMessage();
			// Clearing the id after sending means a later OnHide has no stale phrase to show.
			selectedId = 0;
			ShowSelfMessageStartTime = 0f;
		}

		// Only this timer clears isOpened, so the picker stays blocked until the re-enable delay
		// has passed.
		if (EnableStartTime != 0f && EnableStartTime <= Time.time)
		{
			if (chatSelectorGroup != null)
			{
				chatSelectorGroup.interactable = true;
			}
			if (AvatarButton != null)
			{
				AvatarButton.interactable = true;
			}
			isOpened = false;
			EnableStartTime = 0f;
		}
	}

	public void ShowChatSelector()
	{
		// A second open while the panel is up, or before the last pick's timers finish, is
		// ignored.
		if (isOpened || User.instance == null)
		{
			return;
		}

		if (chatSelectorGroup == null)
		{
			chatSelectorGroup = chatSelectorObject.GetComponent<CanvasGroup>();
		}
		// interactable is false between a pick and its re-enable time, which also blocks
		// reopening.
		if (chatSelectorGroup != null && !chatSelectorGroup.interactable)
		{
			return;
		}

		isOpened = true;

		List<int> chatList = User.instance.GetChatterList();
        // Every button is hidden first; the next loop shows one button per phrase in the list.
        for (int i = 0; i < Utils.CHAT_INGAME_COUNT; i++)
        {
            ButtonTexts[i].text = LocalizationController.GetText(string.Format("Chatter.{0}", 1));
            ButtonObjects[i].gameObject.SetActive(false);
        }
        for (int i = 0; i < chatList.Count && i < Utils.CHAT_INGAME_COUNT; i++)
		{
			ButtonTexts[i].text = LocalizationController.GetText(string.Format("Chatter.{0}", chatList[i]));
			ButtonObjects[i].gameObject.SetActive(true);

			if (i >= chatList.Count || i >= Utils.CHAT_INGAME_COUNT)
			{
				break;
			}
		}

		Vector3 newPosition = bottomImage.localPosition;
		// Each phrase fewer than the button count raises the bottom image by 52 units; with two
		// fewer, y = -(296 - 104) = -192, and with none fewer it sits at -296.
		newPosition.y = -(296 - (52 * (Utils.CHAT_INGAME_COUNT - chatList.Count)));
		bottomImage.localPosition = newPosition;

        // The panel starts at zero scale and alpha so the tweens below grow and fade it in.
        chatSelectorObject.localScale = new Vector3(0f, 0f, 1f);
		chatSelectorGroup.alpha = 0f;
        chatSelectorObject.gameObject.SetActive(true);
		iTween.ScaleTo(gameObject, iTween.Hash(
			"x", 1f,
			"y", 1f,
			"time", 0.2f,
			"easeType", "easeInOutQuad"
		));
		iTween.ValueTo(gameObject, iTween.Hash(
			"from", 0f,
			"to", 1f,
			"time", 0.2f,
			"onupdatetarget", gameObject, "onupdate", "FadeUpdate"
		));
	}

	public void FadeUpdate(float alphaValue)
	{
		if (chatSelectorGroup != null)
		{
			chatSelectorGroup.alpha = alphaValue;
		}
	}

	public void onButtonClick(int index)
	{
		List<int> chatList = User.instance.GetChatterList();
		// Clicks are ignored when the list holds more phrases than there are buttons or when the
		// index is outside the button range.
		if (chatList.Count > Utils.CHAT_INGAME_COUNT || index < 0 || index >= Utils.CHAT_INGAME_COUNT)
		{
			return;
		}
		
		selectedId = chatList[index];
		// Pick timeline: the panel shrinks after 0.1 s, the phrase is shown after 0.8 s, and input
		// returns after 5 s.
		ScaleDownAnimateStartTime = Time.time + 0.1f;
		ShowSelfMessageStartTime = Time.time + 0.8f;
		EnableStartTime = Time.time + 5f;
		chatSelectorGroup.interactable = false;
		if (AvatarButton != null)
		{
			AvatarButton.interactable = false;
		}
	}

	public void OnHide()
	{
		selectedId = 0;
		// Closing without a pick scales the panel out and re-enables it after 0.2 s; no message is
		// sent because ShowSelfMessageStartTime stays zero.
		ScaleDownAnimateStartTime = Time.time + 0.1f;
        EnableStartTime = Time.time + 0.2f;
    }

	public void ShowSelfMessage() {
		LevelController.instance.ShowChatterMessage(selectedId, true);
	}

	private void OnDestroy() {
		iTween.Stop(gameObject);
	}
}
