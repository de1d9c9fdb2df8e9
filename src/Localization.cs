/*
 * Loads quoted key/value pairs from a strings text file into the shared static dict. Get returns
 * the stored value, or the key itself when it is absent.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class Localization
{
	public static Dictionary<string,string> dict = new Dictionary<string,string>();
	
	public static void setup(string stringsFileName,string lang="en"){
		readLocalizationFile(stringsFileName);
	}
	
	public static void readLocalizationFile(string stringsFile){
		string text = Unity.unity.getContentOfTextFile(stringsFile, "strings");
		// A pair matches only after a newline plus one whitespace character, as "\n \"key\" =
		// \"value\";". A repeated key overwrites the earlier value.
		MatchCollection mc = Regex.Matches(text, "\\n\\s\"(.+)\"\\s*=\\s*\"(.+)\"\\s*;");
		foreach(Match m in mc){
			if(m.Success){
				string key = m.Groups[1].Captures[0].Value;
				string val = m.Groups[2].Captures[0].Value;
				dict[key] = val;
			}
		}
	}
	
	public static string Get(string key){
		if(dict.ContainsKey(key))return dict[key];
		return key;
	}
}
