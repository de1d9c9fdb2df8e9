// Stand-in for the platform's app store (the in-app billing plugin that InAppPurchases talks to), not the
// real store: it bills nobody. It can make payments, serves a fixed catalogue of product ids with prices,
// and answers every purchase request as not paid (failed/cancelled), unless a test's own call to Pay has
// paid that request. Answers come from Poll, which InAppPurchases calls every frame.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class AppStore
{
	/// <summary>
	/// Seconds of game time (Time.time) a purchase request stays open before the store answers it.
	/// </summary>
	public const float AnswerDelay = 1f;

	/// <summary>
	/// Product id to price as the store shows it.
	/// </summary>
	public static readonly Dictionary<string, string> Catalogue = new Dictionary<string, string>
	{
		{ "coins.small", "$0.99" },
		{ "coins.medium", "$1.99" },
		{ "coins.large", "$4.99" },
		{ "spiders", "$1.99" },
		{ "remove.adverts", "$0.99" },
	};

	class Request
	{
		public string productId;
		public float due;
		public Action<string, bool> callback;
	}

	static readonly List<Action<Dictionary<string, string>>> catalogueRequests = new List<Action<Dictionary<string, string>>>();
	static readonly List<Request> openRequests = new List<Request>();
	// Product ids paid by a test, one entry per request to pay.
	static readonly List<string> paidProducts = new List<string>();

	public static bool CanMakePayments()
	{
		return true;
	}

	/// <summary>
	/// The catalogue is handed to the callback on the next Poll.
	/// </summary>
	public static void RequestProducts(Action<Dictionary<string, string>> callback)
	{
		catalogueRequests.Add(callback);
	}

	/// <summary>
	/// Opens a purchase request. The first Poll at least AnswerDelay seconds later calls back with the
	/// product id and whether it was paid.
	/// </summary>
	public static void Purchase(string productId, Action<string, bool> callback)
	{
		openRequests.Add(new Request { productId = productId, due = Time.time + AnswerDelay, callback = callback });
	}

	/// <summary>
	/// For tests only: pays the open request for productId, or if none is open, the next one made.
	/// </summary>
	public static void Pay(string productId)
	{
		paidProducts.Add(productId);
	}

	public static void Poll()
	{
		foreach (Action<Dictionary<string, string>> callback in catalogueRequests.ToArray())
		{
			catalogueRequests.Remove(callback);
			callback(new Dictionary<string, string>(Catalogue));
		}
		foreach (Request request in openRequests.ToArray())
		{
			if (Time.time < request.due)
			{
				continue;
			}
			openRequests.Remove(request);
			bool paid = paidProducts.Remove(request.productId);
			request.callback(request.productId, paid);
		}
	}
}
