/*
 * Keeps one static, process-wide list of cookies in which each cookie is a dictionary whose first
 * enumerated key is the cookie name and whose other keys are attributes such as path or domain.
 * ParseSetCookie turns a Set-Cookie header into such dictionaries, AddCookie stores one and
 * replaces any entry with the same name, and GetAsCookieContainer and GetAsCookieString export the
 * list. HTTPResponse only carries response text.
 */
using System;
using System.Net;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Ionic.Zlib;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Base
{
	// HTTP Data classes and Cookie jar

	public class HTTPResponse
	{
		public string textData;
	}

		public class CookieJar
		{

			/// <summary>
			/// Shared by every caller. Entries depend on the name being the first key, which
			/// ParseSetCookie satisfies by inserting the name before any attribute.
			/// </summary>
			static List<Dictionary<string, string>> content = new List<Dictionary<string, string>>();

			public static void Clear()
			{
				CookieJar.content = new List<Dictionary<string, string>>();
			}



			public static CookieContainer GetAsCookieContainer()
			{
				System.Net.CookieContainer cookies = new CookieContainer();
				foreach (Dictionary<string, string> cookie in CookieJar.content)
				{
					IEnumerator keys = cookie.Keys.GetEnumerator();
					keys.MoveNext();
					string k = keys.Current as string;
					string v = cookie[k];
					// A cookie without path or domain attributes gets "/" and a fixed default
					// domain.
					string p = "/";
					string d = ".facebook.com";
					if (cookie.ContainsKey("path"))
					{
						p = cookie["path"];
					}
					if (cookie.ContainsKey("domain"))
					{
						d = cookie["domain"];
					}
					System.Net.Cookie c = new Cookie(k, v, p, d);
					if (c != null)
					{
						cookies.Add(c);
					}
				}
				return (cookies);
			}



			public static string GetAsCookieString(bool ignore_m_ts = false)
			{
				// Produces "name=value; " pairs with a trailing separator, e.g. a=1 and b=deleted
				// give "a=1; ". Values equal to "deleted" are always skipped, and m_ts is skipped
				// only when requested.
				string result = String.Empty;
				foreach (Dictionary<string, string> cookie in CookieJar.content)
				{
					IEnumerator keys = cookie.Keys.GetEnumerator();
					keys.MoveNext();
					string k = keys.Current as string;
					string v = cookie[k];
					string cookieString = k + "=" + v + "; ";
					if (v == "deleted" || ignore_m_ts && k == "m_ts") {
						continue;
					}
					result += cookieString;
				}
				return (result);
			}

			public static void AddCookie(Dictionary<string, string> cookie)
			{
				IEnumerator keys = cookie.Keys.GetEnumerator();
				keys.MoveNext();
				string k = keys.Current as string;
				string v = cookie[k];
				URLRequest.verbose("Cookie jar : Adding cookie : " + k + " -> " + v);
				// Removes every stored cookie with this name, restarting the scan after each
				// removal because indices shift. pos keeps the first match, so the new cookie
				// takes the old place: [x,a,y,a] plus a' gives [x,a',y].
				bool found = true;
				int pos = -1;
				while(found)
				{
					found = false;
					for (int i = 0; i < CookieJar.content.Count; i++)
					{
						Dictionary<string, string> l_cookie = CookieJar.content[i];
						IEnumerator l_keys = l_cookie.Keys.GetEnumerator();
						l_keys.MoveNext();
						string l_k = l_keys.Current as string;
						if (l_k == k)
						{
							found = true;
							if (pos == -1) {
								pos = i;
							}
							CookieJar.content.RemoveAt(i);
							break;
						}
					}
				}
				if (pos != -1) {
					CookieJar.content.Insert(pos, cookie);
				} else {
					CookieJar.content.Add(cookie);
				}
			}

			public static List<Dictionary<string, string>> ParseSetCookie (string Set_Cookie)
			{

				// inserting a marquee around the date values
				// this escapes the contained semi-colons
				MatchCollection matches = Regex.Matches (Set_Cookie, @"expires=([A-Z][a-z][a-z],[a-zA-Z\d\s:-]*)([;,]|$)", RegexOptions.IgnoreCase);
				// Each match adds two quote characters, so later match indices are shifted by off.
				int off = 0;
				foreach (Match match in matches) {
					int start = match.Groups [1].Index;
					int width = match.Groups [1].Length;
					Set_Cookie = Set_Cookie.Insert (start + off, '"' + string.Empty);
					off++;
					Set_Cookie = Set_Cookie.Insert (start + width + off, '"' + string.Empty);
					off++;
				}

				// tokenize :
				string a_token = string.Empty;
				bool a_string = false;
				bool a_value = false;
				List<string> tokens = new List<string> ();
				// Delimiters become their own tokens and quotes are dropped, so "a=1; b" yields a,
				// =, 1, ;, b. Only the first '=' of a pair splits it: "a=b=" yields a, =, b=.
				for (int charIndex = 0; charIndex < Set_Cookie.Length; charIndex++) {
					char cur_char = Set_Cookie [charIndex];
					if (cur_char == '"') {
						// start of string
						if (!a_string) {
							a_string = true;
							// end of string
						} else if (a_string) {
							a_string = false;
						}
					} else if (cur_char == ';' || cur_char == ',' || cur_char == '=') {
						// we have a token delimiter
						if (a_string || cur_char == '=' && a_value) {
							a_token += cur_char;
						} else {
							// a_value is set by '=' and cleared by ';' or ',', which ends the
							// value.
							a_value = cur_char == '=';
							tokens.Add (a_token.Trim (new Char[]{ ' ' }));
							a_token = string.Empty;
							tokens.Add (string.Empty + cur_char);
						}
					} else {
						a_token += cur_char;
					}
				}
				// Keeps the final token when the header has no trailing delimiter.
				if (a_token.Trim (new Char[]{ ' ' }) != string.Empty) {
					tokens.Add (a_token.Trim (new Char[]{ ' ' }));
				}

				List<Dictionary<string, string>> result = new List<Dictionary<string, string>> ();
				int pos = 0;
				Dictionary<string, string> root = new Dictionary<string, string> ();
				// Reads name, optional '=' and value. ',' closes the current cookie and ';' keeps
				// adding attributes to it: "a=1; path=/, b=2" gives [{a:1,path:/},{b:2}].
				while (pos < tokens.Count) {
					string name = tokens [pos];
					pos++;
					string value = pos < tokens.Count ? tokens [pos] : string.Empty;
					pos++;
					if (value == "=") {
						value = pos < tokens.Count ? tokens [pos] : string.Empty;
						pos++;
					}
					string tag = string.Empty;
					// A name without '=' reads the delimiter as its value, so it is blanked, and
					// ',' still ends the cookie.
					if (value == ",") {
						tag = ",";
						value = string.Empty;
					} else if (value == ";") {
						value = string.Empty;
					}
					root [name] = value;
					string peek_tag = pos < tokens.Count ? tokens [pos] : string.Empty;
					if (peek_tag == "," || peek_tag == ";") {
						pos++;
					}
					if (peek_tag == "," || tag == ",") {
						result.Add (root);
						root = new Dictionary<string, string> ();
					}
				}
				// The last dictionary is always added, so empty input yields one empty dictionary.
				result.Add (root);

				return result;
			}

		}

}
