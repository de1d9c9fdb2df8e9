namespace Base
{
	/// <summary>
	/// Log helper of the HTTP code; CookieJar.AddCookie logs through verbose.
	/// </summary>
	public static class URLRequest
	{
		public static void verbose(string message)
		{
			UnityEngine.Debug.Log(message);
		}
	}
}
