/*
 * Wraps a Newtonsoft JToken so JSON can be read by key or index through typed getters.
 */
using System;
using System.IO;
using Newtonsoft.Json.Linq;

namespace DraraVel.JSON
{
    /// <summary>
    /// A node of parsed JSON. Reading a key that is not there gives an empty node (Value "", AsInt 0,
    /// AsBool false), so lookups never throw; Parse gives null for text that is not JSON.
    /// </summary>
    public class ODD_JSONNode
    {
        private readonly JToken m_Token;

        private ODD_JSONNode(JToken token)
        {
            m_Token = token;
        }

        public static ODD_JSONNode Parse(string aJSON)
        {
            try
            {
                // Null or empty text returns null before JToken.Parse is tried.
                return string.IsNullOrEmpty(aJSON) ? null : new ODD_JSONNode(JToken.Parse(aJSON));
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static ODD_JSONNode ParseFromFile(string path)
        {
            // ReadAllText runs outside Parse's try, so read errors still throw; only a missing
            // file gives null.
            return File.Exists(path) ? Parse(File.ReadAllText(path)) : null;
        }

        public ODD_JSONNode this[string aKey]
        {
            // On an array, a value or an empty node there is no object to search, so an empty node
            // comes back and chains like n["a"]["b"]["c"] never throw.
            get { return new ODD_JSONNode((m_Token as JObject)?[aKey]); }
        }

        public ODD_JSONNode this[int aIndex]
        {
            // Negative or past-the-end indexes, or indexing a non-array, give an empty node: with
            // three items, [3] is empty.
            get { return new ODD_JSONNode(m_Token is JArray a && aIndex >= 0 && aIndex < a.Count ? a[aIndex] : null); }
        }

        public string Value
        {
            get
            {
                if (m_Token == null || m_Token.Type == JTokenType.Null) return "";
                // Scalars are formatted in the invariant culture, so 1.5 reads "1.5" everywhere
                // and true reads "True"; objects and arrays give their JSON text.
                return m_Token is JValue v ? Convert.ToString(v.Value, System.Globalization.CultureInfo.InvariantCulture) : m_Token.ToString();
            }
        }

        /// <summary>
        /// "3.9" fails the integer parse, goes through AsDouble, and the cast truncates it to 3;
        /// text that is not a number gives 0.
        /// </summary>
        public int AsInt => int.TryParse(Value, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var i) ? i : (int)AsDouble;
        public double AsDouble => double.TryParse(Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var d) ? d : 0.0;
        public float AsFloat => (float)AsDouble;
        /// <summary>
        /// bool.TryParse takes "true" or "false" in any case; anything else falls back to AsInt, so
        /// "2" is true and "" is false.
        /// </summary>
        public bool AsBool => bool.TryParse(Value, out var b) ? b : AsInt != 0;

        public static implicit operator string(ODD_JSONNode d)
        {
            // A null node converts to null, but an empty node converts to "".
            return d?.Value;
        }

        public override string ToString()
        {
            return m_Token?.ToString() ?? "";
        }
    }
}
