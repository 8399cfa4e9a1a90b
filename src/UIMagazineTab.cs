/*
 * Shop page that lists purchasable virtual goods in the paged grid of UIPageView. Activation
 * refreshes the credits label. If User has not loaded goods yet, it shows the indicator and
 * requests them; otherwise it rebuilds the local list when that list is empty. ReloadItems keeps
 * only goods with a known localized name that the user does not own. FillCell writes each cell's
 * name, dice image and price from that list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIMagazineTab : UIPageView
{
    public Text credits;   
    /// <summary>
    /// Filtered copy of User's virtual goods. Its size is what the base page view uses to create
    /// and remove pages.
    /// </summary>
    private List<GameSparks.Api.Responses.ListVirtualGoodsResponse._VirtualGood> goods = new List<GameSparks.Api.Responses.ListVirtualGoodsResponse._VirtualGood>();


    public override void OnBecomeActive()
    {
        base.OnBecomeActive();

        UpdateUI();

        if (User.instance.IsGoodsLoaded() == false)
        {
            ShowActivityIndicator(true);
            User.instance.LoadVirtualGoods();
        }
        else
        {
            if (goods.Count == 0)
                ReloadItems();
            ShowActivityIndicator(false);
        }        
    }

    public void UpdateUI()
    {
        credits.text = string.Format("{0}:\n{1}", LocalizationController.GetText("Credits"), User.instance.GetCredits());
    }

    public void ClearGoods()
    {
        goods.Clear();
    }

    protected override int GetGoodsCount()
    {
        return goods.Count;
    }    

    public void OnUpdateVirtualGoods()
    {
        ShowActivityIndicator(false);
        ReloadItems();             
    }

    public void OnLoadVirtualGoodsFailed()
    {
        ShowActivityIndicator(false);
    }

    public override void ReloadItems()
    {
        goods.Clear();
        ArrayList virtualGoods = User.instance.GetVirtualGoods();
        for (int i = 0; i < virtualGoods.Count; i++)            
        {
            GameSparks.Api.Responses.ListVirtualGoodsResponse._VirtualGood obj = (GameSparks.Api.Responses.ListVirtualGoodsResponse._VirtualGood)virtualGoods[i];
            if (IsValidGoods(obj))
                goods.Add(obj);
        }       
    }

    private bool IsValidGoods(GameSparks.Api.Responses.ListVirtualGoodsResponse._VirtualGood goods)
    {
        // Goods with no localization text are hidden, as are goods the user already owns.
        if (LocalizationController.GetText(goods.ShortCode) == LocalizationController.UNKNOWN_LOCALIZATION_TEXT)
            return false;

        if (User.instance.IsUserHaveItem(goods.ShortCode))
            return false;

        return true;
    }

    public void BuySuccess(string code)
    {
        GameController.instance.SendMetric("Buying", "BuyingSuccess", code);

        MainMenu.instance.workshop.panelMenu.OpenMyPanelSubMenu(0);
    }

    public void BuyFailed()
    {
        // With DontRequireReceiver, SendMessage raises no error when the buy-item object has no
        // BuyFailed method.
        UIMessageBoxController.instance.buyItem.SendMessage("BuyFailed", SendMessageOptions.DontRequireReceiver);
    }
   
    protected override void FillCell(UIWorkshopRow cell, int index)
    {
        cell.nameText.text = LocalizationController.GetText(goods[index].ShortCode);
        cell.shortCode = goods[index].ShortCode;
        cell.isMarketCell = true;
        int diceIndex = Utils.GetDiceIndexByCode(cell.shortCode);
        // Only the upper bound is checked. A dice index at or past the image array length leaves
        // the cell's sprite as it was.
        if(diceIndex < MainMenu.instance.dicesImages.Length)
        cell.image.sprite = MainMenu.instance.dicesImages[diceIndex];

        // Golden dice show a real-money price from GameController. Other goods show their
        // Currency1Cost followed by the localized credits suffix.
        if (Utils.IsGoldenDice(cell.shortCode))
        {
            cell.priceText.text = GameController.instance.GetGoldenDiceRealPrice();
        }
        else
        {
            cell.priceText.text = string.Format("{0} {1}", goods[index].Currency1Cost, LocalizationController.GetText("Cr"));
        }
    }
}
