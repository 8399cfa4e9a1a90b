// Stand-in for Unity IAP (UnityEngine.Purchasing). There is no store or payment here: the products
// the store knows and their prices are the table below; initialization succeeds a frame later, and
// every purchase answers unpaid (OnPurchaseFailed, PaymentDeclined) unless a test has called
// StandInStore.PayNextPurchase(): then ProcessPurchase gets the product with a Google Play style
// receipt {"Store","TransactionID","Payload"} whose Payload holds "json" (the purchase data:
// orderId, productId, purchaseTime, purchaseState, purchaseToken) and "signature" (the marker
// StandInStore.Signature, which the game server stand-in accepts).
using System;
using System.Collections.Generic;
using StandIns;

namespace UnityEngine.Purchasing
{
	public enum ProductType
	{
		Consumable,
		NonConsumable,
		Subscription
	}

	public enum PurchaseProcessingResult
	{
		Complete,
		Pending
	}

	public enum PurchaseFailureReason
	{
		PurchasingUnavailable,
		ExistingPurchasePending,
		ProductUnavailable,
		SignatureInvalid,
		UserCancelled,
		PaymentDeclined,
		DuplicateTransaction,
		Unknown
	}

	public enum InitializationFailureReason
	{
		PurchasingUnavailable,
		NoProductsAvailable,
		AppNotKnown
	}

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
	}

	public interface IStoreExtension
	{
	}

	public interface IExtensionProvider
	{
		T GetExtension<T>() where T : IStoreExtension;
	}

	public interface IAppleExtensions : IStoreExtension
	{
		void RestoreTransactions(Action<bool> callback);
	}

	public interface IPurchasingModule
	{
	}

	public class StandardPurchasingModule : IPurchasingModule
	{
		public static StandardPurchasingModule Instance()
		{
			return new StandardPurchasingModule();
		}
	}

	public class ConfigurationBuilder
	{
		internal readonly List<ProductDefinition> definitions = new List<ProductDefinition>();

		/// <summary>
		/// Both module arguments are ignored here, whereas in Unity IAP the modules supply the
		/// stores that the builder configures.
		/// </summary>
		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
		{
			return new ConfigurationBuilder();
		}

		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			definitions.Add(new ProductDefinition(id, type));
			return this;
		}
	}

	public class ProductDefinition
	{
		public string id { get; private set; }
		public string storeSpecificId { get; private set; }
		public ProductType type { get; private set; }

		public ProductDefinition(string id, ProductType type)
		{
			this.id = id;
			this.storeSpecificId = id;
			this.type = type;
		}
	}

	public class ProductMetadata
	{
		public string localizedPriceString { get; internal set; }
		public string isoCurrencyCode { get; internal set; }
	}

	public class Product
	{
		public ProductDefinition definition { get; internal set; }
		public ProductMetadata metadata { get; internal set; }
		public bool availableToPurchase { get; internal set; }
		public string receipt { get; internal set; }
	}

	public class ProductCollection
	{
		public Product[] all { get; internal set; }

		public Product WithID(string id)
		{
			foreach (Product product in all)
			{
				if (product.definition.id == id)
				{
					return product;
				}
			}
			return null;
		}
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct { get; private set; }

		internal PurchaseEventArgs(Product product)
		{
			purchasedProduct = product;
		}
	}

	public static class UnityPurchasing
	{
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			StandInStore.Controller controller = new StandInStore.Controller(listener, builder.definitions);
			StandInLater.Run(0f, () =>
			{
				// Unity IAP reports NoProductsAvailable when none of the products can be bought;
				// here it is reported only when the builder added no products at all. Ids missing
				// from the price table still count, as products whose availableToPurchase is
				// false.
				if (controller.products.all.Length == 0)
				{
					listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
				}
				else
				{
					listener.OnInitialized(controller, controller);
				}
			});
		}
	}

	/// <summary>
	/// Stand-in only: the store's catalogue and its test switch.
	/// </summary>
	public static class StandInStore
	{
		/// <summary>
		/// The marker put in the receipt's signature field.
		/// </summary>
		public const string Signature = "stand-in-store";

		private const string CurrencyCode = "USD";
		private const float PurchaseTime = 1f;

		// The products the store sells and their prices; any other product id is unavailable.
		private static readonly Dictionary<string, string> prices = new Dictionary<string, string>
		{
			{ "iap_goldendice", "1.99" },
			{ "iap_1000credits", "0.99" },
			{ "iap_5000credits", "3.99" },
			{ "iap_15000credits", "9.99" }
		};

		private static bool payNext;
		private static int orderCount;

		/// <summary>
		/// The next purchase is paid (once) instead of declined.
		/// </summary>
		public static void PayNextPurchase()
		{
			payNext = true;
		}

		internal class Controller : IStoreController, IExtensionProvider, IAppleExtensions
		{
			private readonly IStoreListener listener;
			private readonly ProductCollection collection = new ProductCollection();
			private int pendingIn = -1;

			public Controller(IStoreListener listener, List<ProductDefinition> definitions)
			{
				this.listener = listener;
				List<Product> list = new List<Product>();
				foreach (ProductDefinition definition in definitions)
				{
					Product product = new Product();
					product.definition = definition;
					product.metadata = new ProductMetadata();
					string price;
					product.availableToPurchase = prices.TryGetValue(definition.storeSpecificId, out price);
					product.metadata.localizedPriceString = price ?? string.Empty;
					product.metadata.isoCurrencyCode = CurrencyCode;
					list.Add(product);
				}
				collection.all = list.ToArray();
			}

			public ProductCollection products
			{
				get { return collection; }
			}

			public void InitiatePurchase(Product product)
			{
				if (product == null || !product.availableToPurchase)
				{
					StandInLater.Run(0f, () => listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable));
					return;
				}
				if (StandInLater.Alive(pendingIn))
				{
					StandInLater.Run(0f, () => listener.OnPurchaseFailed(product, PurchaseFailureReason.ExistingPurchasePending));
					return;
				}
				bool paid = payNext;
				payNext = false;
				Debug.Log(string.Format("Store: purchase of {0} for {1} {2}", product.definition.storeSpecificId, product.metadata.localizedPriceString, CurrencyCode));
				pendingIn = StandInLater.Run(PurchaseTime, () =>
				{
					pendingIn = -1;
					if (!paid)
					{
						listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
						return;
					}
					product.receipt = MakeReceipt(product);
					// The listener's result is discarded here. In Unity IAP, returning Pending
					// keeps the transaction open until ConfirmPendingPurchase is called, and this
					// controller has no such method.
					listener.ProcessPurchase(new PurchaseEventArgs(product));
				});
			}

			public T GetExtension<T>() where T : IStoreExtension
			{
				if (this is T)
				{
					return (T)(object)this;
				}
				return default(T);
			}

			public void RestoreTransactions(Action<bool> callback)
			{
				// Every product is consumable: there is nothing to restore.
				StandInLater.Run(0f, () => callback(true));
			}
		}

		private static string MakeReceipt(Product product)
		{
			orderCount++;
			string orderId = string.Format("GPA.STANDIN-{0:D4}-{1}", orderCount, Guid.NewGuid().ToString("N").Substring(0, 8));
			Dictionary<string, object> purchase = new Dictionary<string, object>();
			purchase["orderId"] = orderId;
			purchase["productId"] = product.definition.storeSpecificId;
			purchase["purchaseTime"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
			purchase["purchaseState"] = 0;
			purchase["purchaseToken"] = Guid.NewGuid().ToString("N");
			Dictionary<string, object> payload = new Dictionary<string, object>();
			payload["json"] = GAMiniJSON.Json.Serialize(purchase);
			payload["signature"] = Signature;
			Dictionary<string, object> receipt = new Dictionary<string, object>();
			receipt["Store"] = "GooglePlay";
			receipt["TransactionID"] = orderId;
			receipt["Payload"] = GAMiniJSON.Json.Serialize(payload);
			return GAMiniJSON.Json.Serialize(receipt);
		}
	}
}
