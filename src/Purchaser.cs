using System;
using UnityEngine;
using UnityEngine.Purchasing;
using System.Collections.Generic;

public class Purchaser : MonoBehaviour, IStoreListener
{
    private static IStoreController m_StoreController;          // The Unity Purchasing system.
    private static IExtensionProvider m_StoreExtensionProvider; // The store-specific Purchasing subsystems.
    
    public static string[]		iaps = 
	{
		"iap_goldendice",
		"iap_1000credits",
		"iap_5000credits",
		"iap_15000credits"
	};
    
	private Dictionary<string, Product>	idToProduct = new Dictionary<string, Product>();

    void Start()
    {
        if (m_StoreController == null)
        {                
            InitializePurchasing();
        }
    }
    
    public void InitializePurchasing() 
    {
        if (IsInitialized()) return;
       
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
       
		foreach(string iap in iaps)
		{
        	builder.AddProduct(iap, ProductType.Consumable);
		}
      
        UnityPurchasing.Initialize(this, builder);
    }

    private bool IsInitialized()
    {
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }

    public void BuyGoldenDice()
    {
        BuyProductID(iaps[0]);
    }

    public string GetProductIdByIndex(int index)
    {
        return iaps[index];
    }

	public string GetLocalizedPrice(string productId)
	{
		if (idToProduct.ContainsKey(productId))
		{
			string value = string.Format("{0} {1}", idToProduct[productId].metadata.localizedPriceString, idToProduct[productId].metadata.isoCurrencyCode);
			return value;
		}

		return string.Empty;
	}
    
    public void BuyCurrency(int index)
    {
        if (index < 1 || index >= iaps.Length) return;
        
        BuyProductID(iaps[index]);
    }

    void BuyProductID(string productId)
    {
        if (IsInitialized())
        {
            Product product = m_StoreController.products.WithID(productId);
            
            if (product != null && product.availableToPurchase)
            {
                Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
                m_StoreController.InitiatePurchase(product);
            }
            else
            {
				UIMessageBoxController.instance.ShowStandart(LocalizationController.GetText("Error"), string.Format("{0}: {1}", LocalizationController.GetText("BuyError"), -3));
                Debug.LogError("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
            }
        }
        else
        {
			UIMessageBoxController.instance.ShowStandart(LocalizationController.GetText("Error"), string.Format("{0}: {1}", LocalizationController.GetText("BuyError"), -4));
            Debug.LogError("BuyProductID FAIL. Not initialized.");
        }
    }

#if !UNITY_5_3
    public void RestorePurchases()
    {
        // If Purchasing has not yet been set up ...
        if (!IsInitialized())
        {
            // ... report the situation and stop ...
            Debug.LogError("RestorePurchases FAIL. Not initialized.");
            return;
        }

        // If we are running on Apple's platforms...
        if (Application.platform == RuntimePlatform.IPhonePlayer || 
            Application.platform == RuntimePlatform.OSXPlayer)
        {
            var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();

            // ... begin restoring purchases
            apple.RestoreTransactions((result) => {
                // The result parameter will be true/false on iOS and self-reported on OS X. Beware.
                Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
            });
        }
        else
        {
            Debug.LogError("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
        }
    }
#endif

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        // Overall Purchasing system, configured with products for this application.
        m_StoreController = controller;
        // Store specific subsystem, for accessing device-specific store features.
        m_StoreExtensionProvider = extensions;

		for(int i = 0; i < controller.products.all.Length; i++)
		{
			Product p = controller.products.all[i];

			if (p.availableToPurchase)
			{
				idToProduct.Add(p.definition.storeSpecificId, p);
			}
		}
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        // Purchasing set-up has not succeeded. Check error for reason.
        Debug.LogError("OnInitializeFailed InitializationFailureReason:" + error);
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        string productId = args.purchasedProduct.definition.storeSpecificId.ToLower();
        User.instance.BuyRealGoods(args.purchasedProduct.receipt, productId);

        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
		GameController.instance.SendMetric("Buying", "BuyingFailed", string.Format("{0}", (int)failureReason));

		if (failureReason == PurchaseFailureReason.UserCancelled)
		{
			MainMenu.instance.SendMessageToPanel("BuyFailed");
			UIMessageBoxController.instance.bank.SendMessage("BuyFailed", SendMessageOptions.DontRequireReceiver);
		}
		else
		{
			string tText = LocalizationController.GetText(string.Format("PurchaseError{0}", (int)failureReason));

			if (tText == LocalizationController.UNKNOWN_LOCALIZATION_TEXT) tText = LocalizationController.GetText("ErrorUnknown");

			MainMenu.instance.SendMessageToPanel("BuyFailed");
			UIMessageBoxController.instance.ShowStandart(LocalizationController.GetText("Error"), string.Format("{0}: {1}", LocalizationController.GetText("BuyError"), tText));
		}
		
        Debug.LogError(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
    }
}
