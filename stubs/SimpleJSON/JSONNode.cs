// Stand-in for SimpleJSON's JSONNode: real parsing, handed on to Newtonsoft.Json (JToken).
using System;
using Newtonsoft.Json.Linq;

namespace SimpleJSON
{
	public partial class JSONNode
	{
		readonly JToken m_Token;
		JSONNode(JToken token) { m_Token = token; }

		/// <summary>Throws Newtonsoft.Json.JsonReaderException on malformed text; null or empty text gives null.</summary>
		public static JSONNode Parse(string aJSON) => string.IsNullOrEmpty(aJSON) ? null : new JSONNode(JToken.Parse(aJSON));

		public JSONNode this[string aKey] => m_Token is JObject o && o.TryGetValue(aKey, out var t) ? new JSONNode(t) : null;
		public JSONNode this[int aIndex] => m_Token is JArray a && aIndex >= 0 && aIndex < a.Count ? new JSONNode(a[aIndex]) : null;
		public string Value => m_Token is JValue v ? Convert.ToString(v.Value, System.Globalization.CultureInfo.InvariantCulture) : m_Token?.ToString();
		public override string ToString() => m_Token?.ToString(Newtonsoft.Json.Formatting.None);
	}
}
