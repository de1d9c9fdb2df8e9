/*
 * Facebook-facing helpers: FacebookUnity.auth assembles a mobile OAuth dialog query string, Friend
 * pairs a name with a numeric uid and derives a picture address from it, and SocialIntegration
 * offers static friend, picture and score lookups that share no state.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public class FBAuthInfo
{
	public	string 	appid;
}

public class FacebookUnity : MonoBehaviour
{
	public static void auth(string app_key)
	{
		var oauth_url = "https://m.facebook.com/dialog/oauth";
		oauth_url += "?";
		oauth_url += "type=user_agent";
		oauth_url += "&display=touch";
		oauth_url += "&redirect_uri=fbconnect%3A%2F%2Fsuccess";
		oauth_url += "&sdk=ios";
		oauth_url += "&scope=";
		oauth_url += "&client_id=YOUR_FACEBOOK_APP_ID";
	}
}

public class Friend
{
	public string name;
	/// <summary>
	/// Stays 123 unless an object initializer sets uid.
	/// </summary>
	public int uid = 123;

	public string picture_url
	{
		get
		{
			// The uid is appended as decimal text, so uid 1235 gives an address ending in
			// 1235/picture.
			return "https://graph.facebook.com/" + uid + "/picture";
		}
	}
}

public class SocialIntegration
{
	public static void LoginToFacebook(string aFacebookApplicationId)
	{
	}
	
	/// <summary>
	/// Builds the same seven friends on every call and returns them as a new array.
	/// </summary>
	public static Friend[] GetFacebookFriends()
	{
		List<Friend> friends = new List<Friend>();
		
		friends.Add(new Friend{ name = "1", uid = 1235 });
		friends.Add(new Friend{ name = "4234", uid = 1234 });
		friends.Add(new Friend{ name = "2", uid = 1237 });
		friends.Add(new Friend{ name = "Tester", uid = 1225 });
		friends.Add(new Friend{ name = "Alpha", uid = 1255 });
		friends.Add(new Friend{ name = "Bravo", uid = 2225 });
		friends.Add(new Friend{ name = "Charlie", uid = 7235 });
		
		return friends.ToArray(); 
	}
	
	public static byte[] GetFacebookUsersProfilePicture(int aFacebookUserId)
	{
		return new byte[16];
	}
	
	public static int GetScoreForUser(int fb_uid)
	{
		if (fb_uid == 1) return 1;
		if (fb_uid == 42) return 42;
		return 0;
	}
}
