/*
 * Sends gameplay and shop events to a metrics web server as HTTP GET requests, one per event. A
 * single persistent component, held in a static field, fetches a user id from the server once,
 * stores it in PlayerPrefs, and tags every later request with it. Each request also carries the
 * version, edition and platform strings computed in Awake. The static Log methods map each event
 * to a numeric type id, and LogMessage joins their arguments into one comma-separated string.
 * SendMessageAsync then runs as a coroutine on the instance, waiting while the user id is still
 * being fetched.
 */
using UnityEngine;
using System.Collections;

public class ServerLog : MonoBehaviour
{
	// Singleton stuff.
	private static ServerLog instance;

	// Unique userId, obtained from server.
	private string userid;

	// Immutable identifiers, used in db
	private string versionName;
	private string editionName;
	private string platformName;
	
	// URL to PHP script on server.
	public string serverAddress = "http://metrics.example/app/ks.public/metrics2";
	  
	private bool useLocalhostInEditor;
	
	#region Message type ids

	/// <summary>
	/// Each id is sent as the typeid query value, so the ids must stay distinct; each wrapper
	/// method below picks one id for its event.
	/// </summary>
	static int SnakeWinId = 1;
	static int SnakeEscapedId = 2;
	static int SnakeBittenId = 3;
	static int SnakeChickenId = 4;
	static int LevelWonId = 5;
	static int LevelLostId = 6;
	static int NewAchievementId = 7;
	static int ClickedOverlayId = 8;
	static int IntroSkippedId = 9;
	static int StorySkippedId = 10;
	static int ShowLevelPreviewId = 11;
	static int UnlockAllLevelsId = 12;
	static int UnlockLevelId = 13;
	static int UnlockAllSpidersId = 14;
	static int UnlockSpiderId = 15;
	static int FadeToLevelId = 16;
	static int ClickedShareButtonId = 17;
	static int ClickedStoryButtonId = 18;
	static int ClickedStatsButtonId = 19;
	static int ClickedCreditsButtonId = 20;
	static int ClickedPlayButtonId = 21;
	static int ShowShopOverlayNothingId = 22;
	static int ShowShopOverlayCoinsId = 23;
	static int ShowShopOverlayProductId = 24;
	static int RequestConsumablePurchaseId = 25;
	static int RequestUnlockablePurchaseId = 26;
	static int GotProductId = 27;
	static int FailedPurchaseId = 28;
	
	#endregion

	#region Message send interface
	
	// Need to ask server for log userid before
	// we start passing log messages, since all log
	// messages must have associated with it a unique
	// userid
	private static string ServerLogUserIdKey = "ServerLog2UserIdKey";
	
	
	/// <summary>
	/// The first instance becomes the singleton and survives scene loads, and any later copy
	/// destroys its own GameObject. Scenes that each contain a ServerLog therefore still end up
	/// with exactly one.
	/// </summary>
	void Awake ()
	{
		if (instance == null) {
			instance = this;
			
			// Query constants from Game, which checks platform and demo/pro
			editionName = EditionName();
			versionName = VersionName();
			platformName = PlatformName();
			
			if(useLocalhostInEditor && Application.isEditor)
			{
				serverAddress = "http://localhost/metrics2";
			}

			// Request userid from server
			userid = PlayerPrefs.GetString(ServerLogUserIdKey, string.Empty);
			// An empty string means no id was stored. While RequestUserId runs, it also marks the
			// fetch as in progress, and SendMessageAsync waits on it.
			if (userid.Length == 0) {
				StartCoroutine (RequestUserId ());
			} else {
				Debug.Log("Restored userid from PlayerPrefs: " + userid);
			}
			
			// Persist this script across all levels
			DontDestroyOnLoad (gameObject);
		} else {
			Destroy (gameObject);
		}
	}
	
	private string EditionName()
	{
		return Game.proVersion ? "Pro" : "Lite";
	}
	
	private string PlatformName()
	{
		// Checked before the runtime platform so that play sessions inside the editor are reported
		// as Editor.
		if(Application.isEditor){
			return "Editor";	
		}

		if(Application.platform == RuntimePlatform.Android){
			return "Android";	
		}

		if(Application.platform == RuntimePlatform.IPhonePlayer){
			return "IOS";	
		}
		
		return "Unknown";
	}
	
	private string VersionName()
	{
		return Game.versionName;
	}
	
	IEnumerator RequestUserId ()
	{
		string scriptParameters = "version=" + WWW.EscapeURL (versionName.ToString())
				+ "&edition=" + WWW.EscapeURL (editionName.ToString())
				+ "&platform=" + WWW.EscapeURL (platformName.ToString());
				
		string scriptName = "UserId.php";
		
		string url = serverAddress + "/" + scriptName + "?" + scriptParameters;
		
		Debug.Log ("Fetching server logging userid from url: " + url);
		WWW www = new WWW (url);
		yield return www;
		
		if (www.error != null) {
			// Null, unlike empty, marks a failed fetch, and SendMessageAsync drops messages
			// instead of waiting. Nothing is saved to PlayerPrefs, so the next launch tries the
			// request again.
			userid = null;
			Debug.LogError ("Fetching userid from " + url + " failed with error " + www.error);
		} else {
			// The whole response body is taken as the id and saved, so later launches restore it
			// in Awake and skip this request.
			userid = www.text;
			PlayerPrefs.SetString(ServerLogUserIdKey, userid);
			Debug.Log ("Successfully received userid: " + userid);
		}
	}

	public IEnumerator SendMessageAsync (int messageType, string data)
	{

		Debug.Log ("Attempting async send of message " + messageType + ":\"" + data + "\"");
		
		// Wait for userid to be ready
		if (userid == null) {
			Debug.LogWarning ("Dropping log messge: No userid obtained!");
			yield break;
		}
		
		// Yields one frame at a time until RequestUserId replaces the empty id with the server's
		// answer.
		while (userid.Length == 0) {
			yield return null;
		}
		
		// Every value is URL-escaped; params carries the comma-joined arguments built by
		// CompileParameterList.
		string scriptParameters = "userid=" + WWW.EscapeURL (userid.ToString ()) +
				"&typeid=" + WWW.EscapeURL (messageType.ToString ()) +
				"&params=" + WWW.EscapeURL (data.ToString()) +
				"&version=" + WWW.EscapeURL (versionName.ToString()) +
				"&edition=" + WWW.EscapeURL (editionName.ToString()) +
				"&platform=" + WWW.EscapeURL (platformName.ToString());

		string scriptName = "AddEntry.php";
		
		string url = serverAddress + "/" + scriptName + "?" + scriptParameters;
		
		Debug.Log ("URL: " + url);
		WWW www = new WWW (url);
		yield return www;
		
		// A failed send is only logged, and the event is not queued or retried.
		if (www.error != null) {
			Debug.LogError ("Failed submitting: "
				+ scriptParameters
				+ "\nto: "
				+ url
				+ "\nwith error "
				+ www.error);
		}
	}

	/// <summary>
	/// Runs the send as a coroutine on the singleton, so a ServerLog must already have run Awake.
	/// The caller returns at once without waiting for the request.
	/// </summary>
	private static void LogMessage (int messageType, params object[] parameters){
		string dataParameterList = CompileParameterList(parameters);
		instance.StartCoroutine (instance.SendMessageAsync (messageType, dataParameterList));
	}

	private static string CompileParameterList(object[] parameters){
		// No arguments give an empty params value. Otherwise the values are joined with commas in
		// call order, so LogSnakeWin(3, 120) produces "3,120".
		if(parameters.Length == 0){
			return string.Empty;
		}
		

		string output = parameters[0].ToString();
		for(int i=1; i<parameters.Length; i++){
			object p = parameters[i];
			output += ("," + p.ToString());
		}
		
		return output;
	}
	
	#endregion

	#region Mesage send toolbox
		
	public static void LogSnakeWin(int award, int money){
		LogMessage(SnakeWinId, 
			award,
			money);
	}

	public static void LogSnakeEscaped(int money){
		LogMessage(SnakeEscapedId, 
			money);
	}

	public static void LogSnakeBitten(int money){
		LogMessage(SnakeBittenId, 
			money);
	}

	public static void LogSnakeChicken(int money){
		LogMessage(SnakeChickenId, 
			money);
	}

	public static void LogLevelWon(int award){
		LogMessage(LevelWonId, 
			award);
	}

	/// <summary>
	/// Events without data, like this one, send an empty params value.
	/// </summary>
	public static void LogLevelLost(){
		LogMessage(LevelLostId);
	}

	public static void LogNewAchievement(string name, int award, int money){
		LogMessage(NewAchievementId, 
			name, 
			award,
			money);
	}

	public static void LogClickedOverlay(int price, int money){
		LogMessage(ClickedOverlayId, 
			price,
			money);
	}

	public static void LogIntroSkipped(float fadeInTimer){
		LogMessage(IntroSkippedId, 
			fadeInTimer);
	}	

	public static void LogStorySkipped(float fadeInTimer){
		LogMessage(StorySkippedId, 
			fadeInTimer);
	}

	public static void LogShowLevelPreview(int levelId, int money){
		LogMessage(ShowLevelPreviewId, levelId, money);
	}

	public static void LogUnlockAllLevels(){
		LogMessage(UnlockAllLevelsId);
	}

	public static void LogUnlockLevel(int levelId, int money){
		LogMessage(UnlockLevelId, levelId, money);
	}

	public static void LogUnlockAllSpiders(){
		LogMessage(UnlockAllSpidersId);
	}

	public static void LogUnlockSpider(int levelId, int money){
		LogMessage(UnlockSpiderId, levelId, money);
	}

	public static void LogFadeToLevel(int levelId){
		LogMessage(FadeToLevelId, levelId);
	}

	public static void LogClickedShareButton(){
		LogMessage(ClickedShareButtonId);
	}
	
	public static void LogClickedStoryButton(){
		LogMessage(ClickedStoryButtonId);
	}
	
	public static void LogClickedStatsButton(){
		LogMessage(ClickedStatsButtonId);
	}

	public static void LogClickedCreditsButton(){
		LogMessage(ClickedCreditsButtonId);
	}
	
	public static void LogClickedPlayButton(){
		LogMessage(ClickedPlayButtonId);
	}


	/// <summary>
	/// Reports the overlay opened with no specific request, unlike the Coins and Product variants
	/// below, which add what was asked for.
	/// </summary>
	public static void LogShowShopOverlay(int money){
		LogMessage(ShowShopOverlayNothingId, money);
	}

	public static void LogShowShopOverlayCoins(int requestedCoins,int money){
		LogMessage(ShowShopOverlayCoinsId, requestedCoins, money);
	}

	public static void LogShowShopOverlayProduct(string requestedProduct, int money){
		LogMessage(ShowShopOverlayProductId, requestedProduct, money);
	}

	public static void LogRequestConsumablePurchase(string productId){
		LogMessage(RequestConsumablePurchaseId, productId);
	}

	public static void LogRequestUnlockablePurchase(string productId){
		LogMessage(RequestUnlockablePurchaseId, productId);
	}

	/// <summary>
	/// Purchase events pass the product id as their only parameter, so params is just that id.
	/// </summary>
	public static void LogGotProduct(string productId){
		LogMessage(GotProductId, productId);
	}

	public static void LogFailedPurchase(string productId){
		LogMessage(FailedPurchaseId, productId);
	}
	
	#endregion
}
