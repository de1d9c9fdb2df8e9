using UnityEngine;

/// <summary>
/// Interface for device features, such as sharing and likeing on Facebook
/// </summary>
public class DeviceFeatures : MonoBehaviour 
{
	/// <summary>
	/// Single instance kept across scene loads; the static calls use its GameObject name as the
	/// Android callback target.
	/// </summary>
	private static DeviceFeatures instance;
	public  static int likeAward = 100;
	//Variables for liking the game on Facebook
	public static bool attemptingLike = false;
	public static bool likedThisSession = false;
	
	private void Awake()
	{
		// A second copy arriving with a new scene is destroyed so the launch hook runs only once.
		if(instance != null)
		{
			Debug.LogWarning("Oh shit, there is only supposed to be one instance of DeviceFeatures");
			Destroy(gameObject);
		}
		else
		{
			instance = this;
			Debug.Log("DeviceFeatures Awake!");
			DontDestroyOnLoad(gameObject);
			AppLaunched();
		}
	}
	private void OnApplicationPause(bool pause)
	{
		if(!pause)
			EnterForeground();
	}
	
	public static void ClickedShareButton()
	{
		//You should not be able to click the like button twice
		//It is also set to false if you don't actually like
		attemptingLike = true;
		// In the editor there is no Android activity, so the like is granted at once, which also
		// pays the coin reward.
		if(IsEditor())
		{
			LikedSuccessfully();
		}
		else
		{
			string packageName = "com.telletor.killersnake";
			string fullClassName = packageName+"."+"MainActivity";
			string methodName = "displayFacebookPage";
			Debug.Log("Calling static method "+methodName+" for class "+fullClassName);
			AndroidJavaClass myAndroidActivity = new AndroidJavaClass(fullClassName);
			// The GameObject name is passed so the Java side can send LikedOnFacebook back to this
			// object.
			myAndroidActivity.CallStatic(methodName, instance.gameObject.name);
		}
	}
#region Advertisement
	
	/// <summary>
	/// Indicates an opportunity for the app to present an advertisement.
	/// </summary>
	public static void AdvertisementOpportunity()
	{
		if(IsEditor())
		{
			Debug.Log("Editor fallback for AdvertisementOpportunity");
		}
		else
		{
			string packageName = "com.telletor.killersnake";
			string fullClassName = packageName+"."+"MainActivity";
			string methodName = "AdvertisementOpportunity";
			Debug.Log("Calling static method "+methodName+" for class "+fullClassName);
			AndroidJavaClass myAndroidActivity = new AndroidJavaClass(fullClassName);
			myAndroidActivity.CallStatic(methodName);
		}
	}
	
	/// <summary>
	/// Indicates a significant event in the app,
	/// where presenting an advertisement would be appropriate.
	/// </summary>
	/// <param name='allowAdvertising'>
	/// If tapping on the leaderboard is skipped or the event ends the game,
	/// set allowAdvertising to false.
	/// </param>
	public static void SignificantEvent(bool allowAdvertising)
	{
		if(IsEditor())
		{
			Debug.Log("Editor fallback for SignificantEvent");
		}
	}
#endregion Advertisement

	
	/// <summary>
	/// App was launched.
	/// </summary>
	static void AppLaunched()
	{
		if(IsEditor())
		{
			Debug.Log("Editor fallback for AppLaunched");
		}
		else
		{
			string packageName = "com.telletor.killersnake";
			string fullClassName = packageName+"."+"MainActivity";
			// At launch the same Java method as AdvertisementOpportunity is called.
			string methodName = "AdvertisementOpportunity";
			Debug.Log("Calling static method "+methodName+" for class "+fullClassName);
			AndroidJavaClass myAndroidActivity = new AndroidJavaClass(fullClassName);
			myAndroidActivity.CallStatic(methodName);
		}
	}
	
	/// <summary>
	/// App was brought to the foreground from background,
	/// for example after an event in the Facebook app.
	/// </summary>
	static void EnterForeground()
	{
		if(IsEditor())
		{
			Debug.Log("Editor fallback for EnterForeground");
		}
	}
	
	static bool IsEditor()
	{
		return Application.isEditor;
	}
	
	/// <summary>
	/// Called from Java by message name; the message text is not used.
	/// </summary>
	void LikedOnFacebook(string message)
	{
		Debug.Log("Received LikedOnFacebook");
		LikedSuccessfully();
	}
	
	static void LikedSuccessfully()
	{
		Debug.Log("Liked successfully");
		// Adds likeAward coins to the stored balance each time a like is reported.
		Persistent.SetMoney(Persistent.GetMoney()+likeAward);
		Persistent.SetFacebookLiked();
		likedThisSession = true;
		attemptingLike = false;
	}
}
