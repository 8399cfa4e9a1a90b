using UnityEngine;
using UnityEngine.UI;

public class UIBankMessageBox : UIMessageBox {
	public Button button1000;
	public Text textButton1000;
	public Button button5000;
	public Text textButton5000;
	public Button button15000;
	public Text textButton15000;
	public Button freeCredits;
	public Text credits;

	protected override void Show() {
		base.Show();
		UpdateCredits();
		UpdateButtonText(textButton1000, 1000, 1);
		UpdateButtonText(textButton5000, 5000, 2);
		UpdateButtonText(textButton15000, 15000, 3);
	}

	private void UpdateCredits() {
		credits.text = string.Format("{0}: {1}", LocalizationController.GetText("Credits"), User.instance.GetCredits());
	}

	private void UpdateButtonText(Text text, int qty, int iapIndex) { 
		string bankBuy = LocalizationController.GetText("Bank.Buy");
		string creditsText = LocalizationController.GetText("Cr");
		string forWhat = LocalizationController.GetText("Bank.For");
		string realPrice = GameController.instance.GetCurrencyRealPrice(iapIndex);
		text.text = string.Format("{0} {1} {2} {3} {4}", bankBuy, qty, creditsText, forWhat, realPrice);
	}

	public string GetVoicePrice(int index) {
		if (index == 2) {
			return "32 Голоса";
		} else if (index == 3) {
			return "85 Голосов";
		}
		return "9 Голосов";
	}

	protected override void ShowActivityIndicator(bool state) {
		base.ShowActivityIndicator(state);
		button1000.interactable = !state;
		button5000.interactable = !state;
		button15000.interactable = !state;
		freeCredits.interactable = !state;
	}

	public void OnBuy(int index) {
		ShowActivityIndicator(true);
		GameController.instance.PurchaseCurrency(index + 1);
	}

	public void BuyFailed() {
		ShowActivityIndicator(false);
	}

	public void OnFree() {
		AdsController.instance.ShowVideo();
	}

	public void VideoRewardFinished() {
		UpdateCredits();
	}

	public void OnOpenGooglePlay() {
#if UNITY_ANDROID
		Application.OpenURL("https://play.google.com/store/account/orderhistory");
#endif
	}

	public void OnOpenAppStore() {
#if UNITY_IOS
		Application.OpenURL("itms-apps://");
#endif
	}
}
