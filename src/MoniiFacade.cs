/*
 * Wraps a Monii server session in a Unity component. Each public call starts a Monii coroutine
 * with the server URL and app name set by Initialize. The coroutine's QueryResult goes to a
 * private Process method, which reads the reply and reports one Monii.ErrorType through the
 * caller's callback. Authorize must succeed first, because it stores the token that the catalogue
 * and purchase calls send. A purchase has two stages: the initiating reply yields a payment
 * serial, and PollPaymentStatus then queries that serial's status in a loop on this same
 * component.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MoniiFacade : MonoBehaviour {
   /// <summary>
   /// Set only by Initialize and passed to every request, so Initialize must run before any other
   /// call.
   /// </summary>
   string serverURL;
   string appname;

   // After authorize
   public string token;
   /// <summary>
   /// Filled together with token and info after a fully successful authorize; left unchanged when
   /// any read fails.
   /// </summary>
   public JSONObject stats;
   public JSONObject info;

   // After catalogue
   public JSONObject products;

	// Use this for initialization
	public void Initialize(string serverURL, string appname) {
      this.serverURL = serverURL;
      this.appname = appname;
	}
   
   // Only need to do this once.
   public void Authorize(string username, string password, System.Action<Monii.ErrorType> callback)
   {
      // The lambda passes the raw query result and the caller's callback to ProcessAuthorize when
      // the coroutine delivers it.
      StartCoroutine(Monii.AuthorizeRoutine(serverURL, appname, username, password, result => {
         ProcessAuthorize(result, callback);
      }));
   }

   void ProcessAuthorize(Monii.QueryResult result, System.Action<Monii.ErrorType> callback)
   {
      // Query errors are reported before any parsing. Every check compares against ErrorType.None,
      // while success is reported as ErrorType.OK.
      if(result.error != Monii.ErrorType.None)
      {
         callback (result.error);
         return;
      }

      // Token and user info are both read before either is checked, so a token error is reported
      // ahead of a user info error.
      Monii.ReadResult<string> tokenResult = Monii.ReadToken (result.data);

      Monii.ReadResult<JSONObject> userInfoResult = Monii.ReadUserInfo (result.data);

      if(tokenResult.error != Monii.ErrorType.None)
      {
         callback (tokenResult.error);
         return;
      }

      if(userInfoResult.error != Monii.ErrorType.None)
      {
         callback (userInfoResult.error);
         return;
      }

      // Info and stats are nested inside the user info object, so they are read only once that
      // object has parsed.
      Monii.ReadResult<JSONObject> userResult = Monii.ReadUserInfoInfo (userInfoResult.data);
      Monii.ReadResult<JSONObject> userStatsResult = Monii.ReadUserInfoStats (userInfoResult.data);

      if(userResult.error != Monii.ErrorType.None)
      {
         callback (userResult.error);
         return;
      }

      if(userStatsResult.error != Monii.ErrorType.None)
      {
         callback (userStatsResult.error);
         return;
      }

      // Store results
      token = tokenResult.data;
      // The session fields are assigned only after every read has passed, so a failed reply never
      // leaves a partial session.
      info  = userResult.data;
      stats = userStatsResult.data;
      callback (Monii.ErrorType.OK);
   }

   public void CatalogueProducts(System.Action<Monii.ErrorType> callback)
   {
      // Sends the token stored by Authorize, so Authorize must have succeeded before the catalogue
      // is requested.
      StartCoroutine (Monii.CatalogueProductsRoutine (serverURL, appname, token, result => {
         ProcessCatalogueProducts(result, callback);
      }));
   }

   void ProcessCatalogueProducts(Monii.QueryResult result, System.Action<Monii.ErrorType> callback)
   {
      if(result.error != Monii.ErrorType.None)
      {
         callback (result.error);
         return;
      }

      // When parsing fails, products keeps its previous value.
      Monii.ReadResult<JSONObject> productsResult = Monii.ReadProducts (result.data);
      if(productsResult.error != Monii.ErrorType.None)
      {
         callback (productsResult.error);
         return;
      }

      // Store results
      products = productsResult.data;
      callback (Monii.ErrorType.OK);
   }

   public void PurchaseProduct(string productId, System.Action<Monii.ErrorType> callback)
   {
      StartCoroutine(Monii.InitiatePurchaseRoutine(serverURL, appname, token, productId, result => {
         ProcessPurchaseProduct(result, callback);
      }));
   }

   void ProcessPurchaseProduct(Monii.QueryResult result, System.Action<Monii.ErrorType> callback)
   {
      if(result.error != Monii.ErrorType.None)
      {
         callback(result.error);
         return;
      }

      // The payment serial sits inside the payment info object, so the two reads run in order and
      // stop at the first error.
      Monii.ReadResult<JSONObject> paymentInfoResult = Monii.ReadPaymentInfo(result.data);
      if(paymentInfoResult.error != Monii.ErrorType.None)
      {
         callback (paymentInfoResult.error);
         return;
      }

      Monii.ReadResult<string> paymentSerialResult = Monii.ReadPaymentSerial (paymentInfoResult.data);
      if(paymentSerialResult.error != Monii.ErrorType.None)
      {
         callback (paymentSerialResult.error);
         return;
      }
      
      string payserial = paymentSerialResult.data;
      StartCoroutine(PollPaymentStatus(payserial, callback));
   }

   IEnumerator RequestPaymentFromUser(string payserial, System.Action<Monii.ErrorType> callback)
   {
      // Runs the receipt routine inline. Stepping it with MoveNext and yielding each Current makes
      // Unity honour whatever the inner routine waits on, and its result goes to
      // ProcessReturnReceipt.
      IEnumerator routine = Monii.ReturnReceiptRoutine(serverURL, appname, token, payserial, result => {
         ProcessReturnReceipt(payserial, result, callback);
      });
      while(routine.MoveNext())
      {
         yield return routine.Current;
      }
   }

   void ProcessReturnReceipt(string payserial, Monii.QueryResult result, System.Action<Monii.ErrorType> callback)
   {
      if(result.error != Monii.ErrorType.None)
      {
         callback (result.error);
         return;
      }

      // A receipt with no error restarts status polling for the same serial.
      StartCoroutine (PollPaymentStatus (payserial, callback));
   }

   IEnumerator PollPaymentStatus(string payserial, System.Action<Monii.ErrorType> callback)
   {
      while(true)
      {
         // Reset on every pass. The routine's callback fills it, and it is read only after the
         // routine has been stepped to its end.
         Monii.QueryResult statusResult = null;

         IEnumerator routine = Monii.CheckPurchaseStatusRoutine(serverURL, appname, token, payserial, (result) => {
            statusResult = result;
         });
         while(routine.MoveNext())
         {
            yield return routine.Current;
         }

         // The loop repeats status queries while they report no error, and ends only by passing
         // the first error to the callback.
         if(statusResult.error != Monii.ErrorType.None)
         {
            callback (statusResult.error);
            yield break;
         }
      }
   }
}
