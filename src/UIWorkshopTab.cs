/*
 * Workshop page that lists the dice the player owns and marks the selected one. The page view base
 * calls GetGoodsCount and FillCell to build rows from items, which always starts with the classic
 * dice, followed by owned codes that have a localization. The choice is held in diceType while the
 * tab is open and is written back to the user when the tab becomes inactive.
 */
using System.Collections.Generic;
using CodeStage.AntiCheat.Detectors;
using CodeStage.AntiCheat.ObscuredTypes;
using GameSparks.Api.Responses; 
using UnityEngine;

public class UIWorkshopTab : UIPageView {
	public Sprite normalCellBackground;
	public Sprite selectedCellBackground;

	private string diceType = "empty";
	private List<string> items = new List<string>();

	public override void OnBecomeActive () {
		base.OnBecomeActive();
		diceType = User.instance.GetDiceType();
		UpdateUI();
		ReloadItems();
	}

	public override void OnBecomeInactive () {
		base.OnBecomeInactive();
		// "empty" is only the starting value before the user's dice is read, and it is never
		// saved.
		if (diceType != "empty") {
			User.instance.SetDiceType(diceType);
		}
	}
	
	public override void ReloadItems () {
		items.Clear();
		items.Add("CLASSIC_DICE");

		// Only the keys of the owned-items map are used; the stored counts are ignored.
		Dictionary<string, long> keys = User.instance.GetUserItems();
		foreach (string code in keys.Keys) {
			if (IsValidGoods(code)) {
				items.Add(code);
			}
		}
	}

	protected override int GetGoodsCount () {
		return items.Count;
	}

	private void UpdateUI() {
		UpdateSelectedDice();
	}

	protected override void FillCell (UIWorkshopRow cell, int index) {
		cell.nameText.text = LocalizationController.GetText(items[index]);
		cell.shortCode = items[index];
		int diceIndex = (int)Utils.GetDiceIndexByCode(cell.shortCode);
		// An index beyond the image array leaves the cell's sprite unchanged.
		if (diceIndex < MainMenu.instance.dicesImages.Length) {
			cell.image.sprite = MainMenu.instance.dicesImages[diceIndex];
		}

		// Highlights the cell if it holds the current dice.
		if (cell.shortCode == diceType) {
			cell.backgroundImage.sprite = selectedCellBackground;
		}
	}

	private bool IsValidGoods(string code) {
		// A code counts as valid when the localization lookup gives anything other than the
		// unknown-text marker.
		return LocalizationController.GetText(code) != LocalizationController.UNKNOWN_LOCALIZATION_TEXT;
	}

	public void SetDice(string dice) {
		this.diceType = dice;
		UpdateUI();
	}

	/// <summary>
	/// Sets every built row's background to selected or normal, so changing the choice moves the
	/// highlight.
	/// </summary>
	private void UpdateSelectedDice() {
		if (rows != null) {
			for (int i = 0; i < rows.Length; i++) {
				if (rows[i].shortCode == diceType) {
					rows[i].backgroundImage.sprite = selectedCellBackground;
				} else {
					rows[i].backgroundImage.sprite = normalCellBackground;
				}
			}
		}
	}
}
