// Stand-in for the client of the payment service that MoniiFacade wraps, not the real service: it talks to
// no server and bills nobody. It authorizes any user, serves a one-product catalogue and gives each
// purchase a payment serial. A serial's status answers NotPaid unless a test's own call to Pay has paid
// it, when it answers OK. Each routine answers a frame or more after it starts and always calls its
// callback before it ends.
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

public static class Monii
{
	/// <summary>
	/// None: the query or read went through. OK: the payment was made.
	/// </summary>
	public enum ErrorType
	{
		None,
		OK,
		NotPaid,
		UnknownProduct,
		Unauthorized,
		MissingField,
	}

	public class QueryResult
	{
		public ErrorType error;
		public JSONObject data;
	}

	public class ReadResult<T>
	{
		public ErrorType error;
		public T data;
	}

	/// <summary>
	/// Seconds of game time (Time.time) a status query waits for its serial to be paid before it
	/// answers NotPaid.
	/// </summary>
	public const float PaymentWindow = 2f;

	static readonly string[] productIds = { "gj8dckk3d" };
	static readonly HashSet<string> paidSerials = new HashSet<string>();
	static int serialCount;

	/// <summary>
	/// For tests: the serial of the latest purchase initiated.
	/// </summary>
	public static string LastPaymentSerial { get; private set; }

	/// <summary>
	/// For tests only: pays the purchase with that serial.
	/// </summary>
	public static void Pay(string payserial)
	{
		paidSerials.Add(payserial);
	}

	public static IEnumerator AuthorizeRoutine(string serverURL, string appname, string username, string password, Action<QueryResult> callback)
	{
		yield return null;
		JObject userinfo = new JObject { { "info", new JObject { { "username", username } } }, { "stats", new JObject { { "purchases", 0 } } } };
		callback(Answer(ErrorType.None, new JObject { { "token", "token-" + username }, { "userinfo", userinfo } }));
	}

	public static IEnumerator CatalogueProductsRoutine(string serverURL, string appname, string token, Action<QueryResult> callback)
	{
		yield return null;
		if (string.IsNullOrEmpty(token))
		{
			callback(Answer(ErrorType.Unauthorized, null));
			yield break;
		}
		JArray products = new JArray();
		foreach (string id in productIds)
		{
			products.Add(new JObject { { "id", id }, { "name", "Coins" }, { "price", "0.99" } });
		}
		callback(Answer(ErrorType.None, new JObject { { "products", products } }));
	}

	public static IEnumerator InitiatePurchaseRoutine(string serverURL, string appname, string token, string productId, Action<QueryResult> callback)
	{
		yield return null;
		if (string.IsNullOrEmpty(token))
		{
			callback(Answer(ErrorType.Unauthorized, null));
			yield break;
		}
		if (Array.IndexOf(productIds, productId) < 0)
		{
			callback(Answer(ErrorType.UnknownProduct, null));
			yield break;
		}
		LastPaymentSerial = "serial-" + (++serialCount);
		callback(Answer(ErrorType.None, new JObject { { "payment", new JObject { { "serial", LastPaymentSerial }, { "product", productId } } } }));
	}

	public static IEnumerator ReturnReceiptRoutine(string serverURL, string appname, string token, string payserial, Action<QueryResult> callback)
	{
		yield return null;
		callback(Answer(string.IsNullOrEmpty(token) ? ErrorType.Unauthorized : ErrorType.None, new JObject { { "serial", payserial } }));
	}

	/// <summary>
	/// Waits until the serial is paid or PaymentWindow has passed, then answers OK or NotPaid.
	/// </summary>
	public static IEnumerator CheckPurchaseStatusRoutine(string serverURL, string appname, string token, string payserial, Action<QueryResult> callback)
	{
		yield return null;
		if (string.IsNullOrEmpty(token))
		{
			callback(Answer(ErrorType.Unauthorized, null));
			yield break;
		}
		float until = Time.time + PaymentWindow;
		while (!paidSerials.Contains(payserial) && Time.time < until)
		{
			yield return null;
		}
		callback(Answer(paidSerials.Contains(payserial) ? ErrorType.OK : ErrorType.NotPaid, new JObject { { "serial", payserial } }));
	}

	public static ReadResult<string> ReadToken(JSONObject data)
	{
		return ReadString(data, "token");
	}

	public static ReadResult<JSONObject> ReadUserInfo(JSONObject data)
	{
		return ReadContainer(data, "userinfo");
	}

	public static ReadResult<JSONObject> ReadUserInfoInfo(JSONObject userinfo)
	{
		return ReadContainer(userinfo, "info");
	}

	public static ReadResult<JSONObject> ReadUserInfoStats(JSONObject userinfo)
	{
		return ReadContainer(userinfo, "stats");
	}

	public static ReadResult<JSONObject> ReadProducts(JSONObject data)
	{
		return ReadContainer(data, "products");
	}

	public static ReadResult<JSONObject> ReadPaymentInfo(JSONObject data)
	{
		return ReadContainer(data, "payment");
	}

	public static ReadResult<string> ReadPaymentSerial(JSONObject paymentInfo)
	{
		return ReadString(paymentInfo, "serial");
	}

	static QueryResult Answer(ErrorType error, JObject data)
	{
		return new QueryResult { error = error, data = data == null ? null : new JSONObject(data) };
	}

	static JToken Field(JSONObject data, string key)
	{
		JObject obj = data == null ? null : data.value as JObject;
		return obj == null ? null : obj[key];
	}

	static ReadResult<JSONObject> ReadContainer(JSONObject data, string key)
	{
		JContainer value = Field(data, key) as JContainer;
		if (value == null)
		{
			return new ReadResult<JSONObject> { error = ErrorType.MissingField };
		}
		return new ReadResult<JSONObject> { error = ErrorType.None, data = new JSONObject(value) };
	}

	static ReadResult<string> ReadString(JSONObject data, string key)
	{
		JToken value = Field(data, key);
		if (value == null || value.Type != JTokenType.String)
		{
			return new ReadResult<string> { error = ErrorType.MissingField };
		}
		return new ReadResult<string> { error = ErrorType.None, data = (string)value };
	}
}
