using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using GameSparks.Api.Responses;
using GameSparks.Core;

public class UIPlayTab : UIBaseTab {
	public RectTransform content;
	public GameObject rowPrefab;
	public Button bet1Button;
	public Button bet2Button;
	public Button bet3Button;
	public Text bet1ButtonText;
	public Text bet2ButtonText;
	public Text bet3ButtonText;
	public Text credits;
	public Text award;
	public Text desc;
	public Button playButton;

	private UITransition awardTranstion;
	private UITransition descTranstion;
	private Sprite bet1OriginalSprite;
	private Sprite bet2OriginalSprite;
	private Sprite bet3OriginalSprite;
	private UILeaderboardRow[] rows;
	private int currentBet = -1;
	private bool firstShow = true;

	public override void Init () {
		awardTranstion = award.GetComponent<UITransition>();
		awardTranstion.Init();

		descTranstion = desc.GetComponent<UITransition>();
		descTranstion.Init();
	}

	public override void OnBecomeActive () {
		base.OnBecomeActive();
		desc.gameObject.SetActive(false);
		Color white = Color.white;
		white.a = 0f;
		Color grayColor = new Color(.6f, .6f, .6f, 0);
		ObscuredLong wins = User.instance.GetWins();
		ObscuredInt betIndex = User.instance.GetBetIndex();
		UpdateUI();
		bet1OriginalSprite = bet1Button.image.sprite;
		bet2OriginalSprite = bet2Button.image.sprite;
		bet3OriginalSprite = bet3Button.image.sprite;
		string bet = LocalizationController.GetText("Bet");
		bet1ButtonText.text = string.Format("{0}: {1}", bet, 5);
		bet2ButtonText.text = string.Format("{0}: {1}", bet, 25);
		bet3ButtonText.text = string.Format("{0}: {1}", bet, 50);

		SelectBet(User.instance.GetBetIndex());
	}

	public override void OnBecomeInactive () {
		firstShow = true;
		bet2Button.interactable = true;
		bet3Button.interactable = true;
		if (bet1OriginalSprite != null) {
			bet1Button.image.sprite = bet1OriginalSprite;
			bet2Button.image.sprite = bet2OriginalSprite;
			bet3Button.image.sprite = bet3OriginalSprite;
		}
		currentBet = -1;
		base.OnBecomeInactive();
		UnloadScrollView();
	}

	public void SelectBet(int index) {
		if (currentBet == index) {
			return;
		}

		int multi = 1;
		currentBet = index;
		User.instance.SetBetIndex(index);
		if (index == 0) {
			bet1Button.image.sprite = bet1Button.spriteState.pressedSprite;
			bet2Button.image.sprite = bet2OriginalSprite;
			bet3Button.image.sprite = bet3OriginalSprite;
		} else if (index == 1) {
			multi = 5;
			bet2Button.image.sprite = bet2Button.spriteState.pressedSprite;
			bet1Button.image.sprite = bet1OriginalSprite;
			bet3Button.image.sprite = bet3OriginalSprite;
		} else if (index == 2) {
			multi = 10;
			bet3Button.image.sprite = bet3Button.spriteState.pressedSprite;
			bet1Button.image.sprite = bet1OriginalSprite;
			bet2Button.image.sprite = bet2OriginalSprite;
		}

		if (firstShow) {
			ShowCurrentLeaderboard();
			ShowAward();
			firstShow = false;
		} else {
			UILockScreen.instance.EnableInput(false);
			if (rows != null) {
				for (int i = 0; i < rows.Length; i++) {
					rows[i].transition.FadeOut(0.2f);
				}
			}
			awardTranstion.Fade(1f);
			awardTranstion.FadeOut(0.2f);
			if (desc.gameObject.activeSelf) {
				descTranstion.Fade(1f);
				descTranstion.FadeOut(0.2f);
			}
			StartCoroutine(Hide(0.3f));
		}

		ObscuredLong wins = User.instance.GetWins();
		if ((currentBet == 1 && wins < GameController.instance.GetBet2WinCount()) || (currentBet == 2 && wins < GameController.instance.GetBet3WinCount())) {
			playButton.interactable = false;
		} else {
			playButton.interactable = true;
		}
	}

	private IEnumerator Hide(float pauseTime) {
		yield return new WaitForSeconds(pauseTime);
		ShowCurrentLeaderboard();
		ShowAward();
		awardTranstion.FadeIn(fadeInTime);
		UILockScreen.instance.EnableInput(true);
	}

	private void ShowAward() {
		int multi = 1;
		if (currentBet == 1) {
			multi = 5;
		}
		else if (currentBet == 2) {
			multi = 10;
		}
		string text1 = LocalizationController.GetText("PlayMenu.Award");
		string text2 = string.Format(LocalizationController.GetText("PlayMenu.AwardBet"), 1000 * multi, 700 * multi, 400 * multi);
		award.text = string.Format("{0}\n{1}", text1, text2);
	}

	private void ShowCurrentLeaderboard() {
		UnloadScrollView();
		FillLeaderboard(currentBet);
	}

	public void UnloadScrollView() {
		if (rows != null) {
			for (int i = 0; i < rows.Length; i++) {
				GameObject.Destroy(rows[i].gameObject);
			}
			rows = null;
		}
	}

	public void FillLeaderboard(int index) {
		GameObject objectFromPool = null;
		UILeaderboardRow row = null;
		float offset = 0;
		int startRank = 1;

		ObscuredLong wins = User.instance.GetWins();

		if (currentBet == 1 && wins < GameController.instance.GetBet2WinCount()) {
			desc.text = string.Format(LocalizationController.GetText("PlayMenu.BetHelp"), GameController.instance.GetBet2WinCount());
			desc.gameObject.SetActive(true);
			if (!firstShow) {
				descTranstion.Fade(0);
				descTranstion.FadeIn(fadeInTime);
			}
			return;
		} else if (currentBet == 2 && wins < GameController.instance.GetBet3WinCount()) {
			desc.text = string.Format(LocalizationController.GetText("PlayMenu.BetHelp"), GameController.instance.GetBet3WinCount());
			desc.gameObject.SetActive(true);
			if (!firstShow) {
				descTranstion.Fade(0);
				descTranstion.FadeIn(fadeInTime);
			}
			return;
		}

		List <LeaderboardDataResponse._LeaderboardData> data = User.instance.GetWeekLeaderboard(index);
		rows = new UILeaderboardRow[data.Count];
		for (int i = 0; i < data.Count; i++) {
			objectFromPool = Instantiate(rowPrefab, new Vector3(0, offset, 0), Quaternion.identity) as GameObject;
			objectFromPool.transform.SetParent(content.transform, false);
			row = objectFromPool.GetComponent<UILeaderboardRow>();
			row.nameText.text = data[i].Rank + ". " + data[i].UserName;
			row.scoreText.text = data[i].JSONData["SCORE"].ToString();
			row.transition.Init();
			row.transition.FadeIn(fadeInTime);
			rows[i] = row;
			offset -= 50f;
		}
		content.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.Abs(offset));

		if (rows == null || rows.Length == 0) { 
			desc.text = LocalizationController.GetText("PlayMenu.BeFirst");
			desc.gameObject.SetActive(true);
			if (!firstShow) {
				descTranstion.Fade(0);
				descTranstion.FadeIn(fadeInTime);
			}
		} else {
			desc.gameObject.SetActive(false);
		}
	}

	public void OnPlay() {
		if (!UIMessageBoxController.instance.ShowMessageBoxIfInternetIsNotReachable(null) && User.instance.IsAuthorized()) {
			if (User.instance.IsHaveMoneyForMatch()) {
				if (GameController.instance.useEasyPhysics) {
					GameController.instance.EasyPhysics = true;
				} else {
#if !UNITY_WEBGL
					try {
						BulletSharp.DefaultCollisionConfiguration dcc0 =
							new BulletSharp.DefaultCollisionConfiguration ();
					} catch ( System.Exception e ) {
						GameController.instance.EasyPhysics = true;
						Debug.LogError(e.ToString());
						Debug.LogError("Using EasyPhysics mode.");
					}
#endif
				}

				UIMessageBoxController.instance.ShowFindMatchMessageBox();
				GameController.instance.SendScreenMetric("Match.Find");
				User.instance.FindMatch();
			} else {
				UIMessageBoxController.instance.ShowOutOfMoney(LocalizationController.GetText("NotEnoughMoney.MessageBox.Message"));
			}
		}
	}

	public void UpdateUI() {
		credits.text = string.Format("{0}:\n{1}", LocalizationController.GetText("Credits"), User.instance.GetCredits());
	}

	public override void FadeOut (float fadeTime, int subPanel) {
		base.FadeOut(fadeTime, subPanel);
		if (rows != null) {
			for (int i = 0; i < rows.Length; i++) {
				rows[i].transition.FadeOut(fadeTime);
			}
		}
	}

	public override void FadeInElements (float fadeTime, int subPanel) {
		base.FadeInElements(fadeTime, subPanel);
		if (rows != null) {
			for (int i = 0; i < rows.Length; i++) {
				if (rows[i].gameObject.activeSelf) {
					rows[i].transition.FadeIn(fadeTime);
				}
			}
		}
	}
}
