// Stand-in for UnityEngine.Purchasing (Unity IAP, the store and billing). Initialising answers with
// the catalog's products; every purchase fails (unpaid) unless a test's own call approves one; restore
// finds nothing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
	public enum ProductType { Consumable, NonConsumable }
	public enum PurchaseProcessingResult { Complete }
	public enum PurchaseFailureReason { PaymentDeclined }
	public enum InitializationFailureReason { }

	public interface IPurchasingModule { }

	public class StandardPurchasingModule : IPurchasingModule
	{
		public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
	}

	public static class AppleAppStore { public const string Name = "AppleAppStore"; }
	public static class GooglePlay { public const string Name = "GooglePlay"; }
	public static class WinRT { public const string Name = "WinRT"; }

	public class IDs
	{
		internal readonly Dictionary<string, string> byStore = new Dictionary<string, string>();
		public void Add(string id, string store) { byStore[store] = id; }
	}

	public class ConfigurationBuilder
	{
		internal readonly List<ProductDefinition> products = new List<ProductDefinition>();
		public static ConfigurationBuilder Instance(IPurchasingModule module) { return new ConfigurationBuilder(); }

		public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
		{
			string storeId;
			// Only the GooglePlay id is read, whereas real Unity IAP uses the id given for
			// whichever store the app is running on.
			if (storeIDs == null || !storeIDs.byStore.TryGetValue(GooglePlay.Name, out storeId)) storeId = id;
			products.Add(new ProductDefinition(id, storeId));
			return this;
		}
	}

	public class ProductDefinition
	{
		public string id { get; private set; }
		public string storeSpecificId { get; private set; }
		public ProductDefinition(string id, string storeSpecificId) { this.id = id; this.storeSpecificId = storeSpecificId; }
	}

	public class ProductMetadata
	{
		public string localizedPriceString { get; private set; }
		public string localizedTitle { get; private set; }
		public string localizedDescription { get; private set; }
		public ProductMetadata() { }
		public ProductMetadata(string priceString, string title, string description) { localizedPriceString = priceString; localizedTitle = title; localizedDescription = description; }
	}

	public class Product
	{
		public ProductDefinition definition { get; private set; }
		public ProductMetadata metadata { get; private set; }
		public bool availableToPurchase { get; private set; }
		public Product(ProductDefinition definition, ProductMetadata metadata, bool availableToPurchase = true) { this.definition = definition; this.metadata = metadata; this.availableToPurchase = availableToPurchase; }
	}

	public class ProductCollection
	{
		public Product[] all { get; private set; }
		public ProductCollection(Product[] all) { this.all = all; }
		public Product WithID(string id) { return all.FirstOrDefault(p => p.definition.id == id); }
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct { get; private set; }
		public PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }
	}

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product i, PurchaseFailureReason p);
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
	}

	public interface IStoreExtension { }
	public interface IAppleExtensions : IStoreExtension
	{
		void RestoreTransactions(Action<bool> callback);
	}

	public interface IExtensionProvider
	{
		T GetExtension<T>() where T : IStoreExtension;
	}

	public static class UnityPurchasing
	{
		/// <summary>Stand-in only: what the platform store knows of each product (price string, title, description), by product id.</summary>
		public static readonly Dictionary<string, ProductMetadata> Catalog = new Dictionary<string, ProductMetadata>();
		static int approved;

		/// <summary>Stand-in only, for tests: the next purchase is paid (ProcessPurchase) instead of failing; a store set up afresh starts with none.</summary>
		public static void ApproveNextPurchase() { approved++; }

		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			approved = 0;
			var products = builder.products.Select(d =>
			{
				ProductMetadata metadata;
				if (!Catalog.TryGetValue(d.id, out metadata)) metadata = new ProductMetadata("", d.id, "");
				return new Product(d, metadata);
			}).ToArray();
			var store = new Store(listener, new ProductCollection(products));
			// The listener hears back before Initialize returns, whereas real Unity IAP calls
			// OnInitialized later, once the store has answered.
			listener.OnInitialized(store, store);
		}

		class Store : IStoreController, IExtensionProvider, IAppleExtensions
		{
			readonly IStoreListener listener;
			public ProductCollection products { get; private set; }
			public Store(IStoreListener listener, ProductCollection products) { this.listener = listener; this.products = products; }

			public void InitiatePurchase(Product product)
			{
				// Fails at once as declined unless ApproveNextPurchase was called, unlike the real
				// store, which opens the platform's purchase dialog.
				if (approved == 0) { listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined); return; }
				approved--;
				listener.ProcessPurchase(new PurchaseEventArgs(product));
			}

			public T GetExtension<T>() where T : IStoreExtension { return (T)(object)this; }
			/// <summary>
			/// Reports success without restoring anything; the real Apple extension asks the App
			/// Store to replay past purchases.
			/// </summary>
			public void RestoreTransactions(Action<bool> callback) { callback(true); }
		}
	}
}
