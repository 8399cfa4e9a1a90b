/*
 * One cell in the workshop or market grid, identified by shortCode. In the market, a tap opens the
 * buy box, except for an item other than golden dice that the player can't afford, which opens the
 * out-of-money box instead. In the workshop, a tap makes that dice the current one. Each path
 * plays its own button sound.
 */
using UnityEngine;
using UnityEngine.UI;
using GameSparks.Api.Responses;
using GameSparks.Api.Messages;
using System;
using CodeStage.AntiCheat.ObscuredTypes; 

public class UIWorkshopRow : MonoBehaviour {
	public Image image;
	public Image backgroundImage;
	public Text nameText;
	public Text priceText; 
	public UITransition transition;
	public bool isMarketCell;
	public ScrollResize scrollElement;
	public string shortCode = String.Empty;

	public void OnTap() {
		if (isMarketCell) {
			if (Utils.IsGoldenDice(shortCode)) {
				UIMessageBoxController.instance.ShowBuyItem(shortCode);
			} else {
				ListVirtualGoodsResponse._VirtualGood item = User.instance.GetVirtualGoodsByCode(shortCode);
				// A null cost skips the credit check and goes straight to the buy box.
				long? cost = item.Currency1Cost;
				if (cost.HasValue && User.instance.GetCredits() < cost.Value) {
					UIMessageBoxController.instance.ShowOutOfMoney(LocalizationController.GetText("NotEnoughMoneyToBuy.MessageBox.Message"));
				} else {
					UIMessageBoxController.instance.ShowBuyItem(shortCode);
				}
			}
			UIMessageBoxController.instance.PlayButtonMarketBuySound();
		} else {
			MainMenu.instance.workshop.SetDice(shortCode);
			UIMessageBoxController.instance.PlayButtonMarketSelectSound();
		}
	}
}
