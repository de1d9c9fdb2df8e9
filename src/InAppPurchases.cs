using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The game's side of the app store (AppStore): asks for the product catalogue when it wakes and
/// credits each product the store delivers. Game instantiates one from its prefab; every other use
/// is static. Requests are answered through AppStore.Poll, which Update calls.
/// </summary>
public class InAppPurchases : MonoBehaviour
{
	public static string spidersId = "spiders";
	public static string removeAdsId = "remove.adverts";
	public static string[] coinPackIds = new string[] { "coins.small", "coins.medium", "coins.large" };
	public static int[] coinPackAmounts = new int[] { 100, 300, 1000 };

	static InAppPurchases instance;
	// Product id to price, null until the store has answered.
	static Dictionary<string, string> catalogue;
	static int openRequests;

	void Awake ()
	{
		// The latest one owns the static state; answers to an earlier one's requests are ignored.
		instance = this;
		catalogue = null;
		openRequests = 0;
		DontDestroyOnLoad (gameObject);
		AppStore.RequestProducts (ReceivedProductCatalog);
	}

	void Update ()
	{
		AppStore.Poll ();
	}

	void ReceivedProductCatalog (Dictionary<string, string> products)
	{
		if (instance != this) {
			return;
		}
		catalogue = products;
	}

	public static void RequestConsumablePurchase (string productId)
	{
		RequestPurchase (productId);
		ServerLog.LogRequestConsumablePurchase (productId);
	}

	public static void RequestUnlockablePurchase (string productId)
	{
		RequestPurchase (productId);
		ServerLog.LogRequestUnlockablePurchase (productId);
	}

	static void RequestPurchase (string productId)
	{
		openRequests++;
		AppStore.Purchase (productId, instance.PurchaseAnswered);
	}

	void PurchaseAnswered (string productId, bool paid)
	{
		if (instance != this) {
			return;
		}
		openRequests--;
		if (!paid) {
			Debug.Log ("Purchase of " + productId + " failed or was cancelled.");
			ServerLog.LogFailedPurchase (productId);
			return;
		}
		int pack = System.Array.IndexOf (coinPackIds, productId);
		if (pack >= 0) {
			Persistent.SetMoney (Persistent.GetMoney () + coinPackAmounts [pack]);
		} else if (productId == spidersId) {
			Persistent.UnlockSpider (Game.levelIdNone);
		} else if (productId == removeAdsId) {
			Persistent.RemoveAdvertisement ();
		}
		Debug.Log ("Got product " + productId + ".");
		ServerLog.LogGotProduct (productId);
	}

	public static bool HasProduct (string productId)
	{
		return catalogue != null && catalogue.ContainsKey (productId);
	}

	public static string PriceAsString (string productId)
	{
		return HasProduct (productId) ? catalogue [productId] : string.Empty;
	}

	public static bool IsAwaitingPurchases ()
	{
		return openRequests > 0;
	}

	public static bool CanMakePayments ()
	{
		return AppStore.CanMakePayments ();
	}

	public static bool HasReceivedProductCatalog ()
	{
		return catalogue != null;
	}
}
