/*
 * Confirmation box for buying one item. Show reads the item code from the box parameters, looks up
 * its virtual good and builds the prompt with either a real-money or a credit price. OnBuy sends
 * golden dice to a real-money purchase and every other item to a virtual-goods purchase, locking
 * the buy button while it waits. BuyFailed unlocks the button.
 */
using GameSparks.Api.Responses;
using UnityEngine;
using UnityEngine.UI;

public class UIBuyItemMessageBox : UIMessageBox {
	public Button buyButton;
	private string itemCode = string.Empty;

	protected override void Show() {
		base.Show();
		ListVirtualGoodsResponse._VirtualGood markteGood = null;
		ShowActivityIndicator(false);
		if (param.ContainsKey("itemCode")) {
			itemCode = (string) param["itemCode"];
			markteGood = User.instance.GetVirtualGoodsByCode(itemCode);
		}

		// itemCode keeps its value between shows, so a missing parameter still lands here because
		// markteGood stays null; the box then closes itself.
		if (string.IsNullOrEmpty(itemCode) || markteGood == null) {
			Debug.LogError("Unknown item code: " + itemCode);
			UIMessageBoxController.instance.FadeOutCurrentMessageBox();
		} else {
			string price = string.Empty;
			if (Utils.IsGoldenDice(itemCode)) {
				price = GameController.instance.GetGoldenDiceRealPrice();
			} else {
				price = string.Format("{0} {1}", markteGood.Currency1Cost, LocalizationController.GetText("Credits2"));
			}
			messageText.text = string.Format(LocalizationController.GetText("BuyItem.MessageBox.Message"), LocalizationController.GetText(itemCode), price);
		}
	}

	/// <summary>
	/// The buy button stays disabled for as long as the activity indicator is shown.
	/// </summary>
	protected override void ShowActivityIndicator(bool state) {
		base.ShowActivityIndicator(state);
		buyButton.interactable = !state;
	}

	public void OnBuy() {
		ShowActivityIndicator(true);

		if (Utils.IsGoldenDice(itemCode)) {
			GameController.instance.PurchaseGoldenDice();
		} else {
			User.instance.BuyVirtualGoods(itemCode);
		}
	}

	public void BuyFailed() {
		ShowActivityIndicator(false);
	}
}
