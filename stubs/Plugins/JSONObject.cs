// Stand-in for the JSON object class of the JSON library the payment service client uses, not the real
// library: a small wrapper that hands on to Newtonsoft.Json.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// A JSON object or array as the payment service returned it.
/// </summary>
public class JSONObject
{
	internal readonly JToken value;

	internal JSONObject(JToken value)
	{
		this.value = value;
	}

	/// <summary>
	/// The value as compact JSON text.
	/// </summary>
	public override string ToString()
	{
		return value.ToString(Formatting.None);
	}
}
