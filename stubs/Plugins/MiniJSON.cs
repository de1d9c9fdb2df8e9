// Replacement for the MiniJSON parser, written for this project from its callers in src/MiniJsonExtensions.cs; Newtonsoft.Json does the parsing.
using System.Collections;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Reads JSON into the shapes MiniJSON gives: Hashtable for objects, ArrayList for arrays, double
/// for numbers, string, boxed bool and null; and writes such values back as JSON.
/// </summary>
public static class MiniJSON
{
	/// <summary>
	/// Empty or invalid JSON, including text left over after the first value, gives null. Numbers
	/// are doubles, so "12" reads back as 12 and prints as "12".
	/// </summary>
	public static object jsonDecode(string json)
	{
		if (string.IsNullOrEmpty(json))
			return null;
		try
		{
			// Dates stay strings: without this Newtonsoft turns ISO dates into DateTime values.
			using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Double })
			{
				JToken token = JToken.ReadFrom(reader);
				while (reader.Read())
					if (reader.TokenType != JsonToken.Comment)
						return null;
				return ToPlain(token);
			}
		}
		catch (JsonException)
		{
			return null;
		}
	}

	/// <summary>
	/// Writes a Hashtable or any other dictionary as a JSON object, lists as arrays; a value that
	/// cannot be written gives null.
	/// </summary>
	public static string jsonEncode(object json)
	{
		try
		{
			return JsonConvert.SerializeObject(json);
		}
		catch (JsonException)
		{
			return null;
		}
	}

	static object ToPlain(JToken token)
	{
		switch (token.Type)
		{
			case JTokenType.Object:
				var table = new Hashtable();
				foreach (JProperty property in ((JObject)token).Properties())
					table[property.Name] = ToPlain(property.Value);
				return table;
			case JTokenType.Array:
				var list = new ArrayList();
				foreach (JToken item in (JArray)token)
					list.Add(ToPlain(item));
				return list;
			case JTokenType.Integer:
			case JTokenType.Float:
				return (double)token;
			case JTokenType.Boolean:
				return (bool)token;
			case JTokenType.Null:
			case JTokenType.Undefined:
				return null;
			default:
				return token.ToString();
		}
	}
}
