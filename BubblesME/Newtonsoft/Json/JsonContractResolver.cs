/*
 * Lets callers mark single JSON members of a type to be dropped from or forced into serialization,
 * and applies those marks while Json.NET builds each member's contract. For a given type and name,
 * the later of IgnoreProperty and IncludeProperty wins, because each one removes the name from the
 * other set. Members that match neither set keep what the base resolver decided.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Serialization;

namespace Newtonsoft.Json
{
    public class JsonContractResolver : DefaultContractResolver
    {
        /// <summary>
        /// Both dictionaries are keyed by the declaring type and hold JSON member names.
        /// CreateProperty looks up property.DeclaringType, so a member inherited from a base class
        /// matches only entries registered for that base type.
        /// </summary>
        private readonly Dictionary<Type, HashSet<string>> IgnoredProperties = new Dictionary<Type, HashSet<string>>();
        private readonly Dictionary<Type, HashSet<string>> IncludedProperties = new Dictionary<Type, HashSet<string>>();
        public void IgnoreProperty(Type type, params string[] jsonPropertyNames)
        {
            if (!IgnoredProperties.ContainsKey(type))
                IgnoredProperties[type] = new HashSet<string>();

            foreach (var prop in jsonPropertyNames)
            {
                if (IncludedProperties.ContainsKey(type) && IncludedProperties[type].Contains(prop))
                    IncludedProperties[type].Remove(prop);

                IgnoredProperties[type].Add(prop);
            }
        }

        public void IncludeProperty(Type type, params string[] jsonPropertyNames)
        {
            if (!IncludedProperties.ContainsKey(type))
                IncludedProperties[type] = new HashSet<string>();

            foreach (string prop in jsonPropertyNames)
            {
                if (IgnoredProperties.ContainsKey(type) && IgnoredProperties[type].Contains(prop))
                    IgnoredProperties[type].Remove(prop);

                IncludedProperties[type].Add(prop);
            }
        }

        /// <summary>
        /// Whitelisting uses the CLR names of public properties and fields, while CreateProperty
        /// compares JSON names. A member renamed for JSON is therefore matched only when its JSON
        /// name equals its CLR name.
        /// </summary>
        public void IgnoreAllPropertiesExcept(Type type, params string[] whiteListedProperties)
        {
            List<string> temp = new List<string>(whiteListedProperties);
            foreach (var prop in type.GetProperties())
            {
                if (!temp.Contains(prop.Name))
                    IgnoreProperty(type, prop.Name);
            }
            foreach (var prop in type.GetFields())
            {
                if (!temp.Contains(prop.Name))
                    IgnoreProperty(type, prop.Name);
            }
        }

        private bool IsIgnored(Type type, string jsonPropertyName)
        {
            if (!IgnoredProperties.ContainsKey(type))
                return false;

            return IgnoredProperties[type].Contains(jsonPropertyName);
        }

        private bool IsIncluded(Type type, string jsonPropertyName)
        {
            if (!IncludedProperties.ContainsKey(type))
                return false;

            return IncludedProperties[type].Contains(jsonPropertyName);
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            JsonProperty property = base.CreateProperty(member, memberSerialization);

            if (IsIgnored(property.DeclaringType, property.PropertyName))
            {
                // Ignored takes the member out of the contract. ShouldSerialize returning false
                // and the Ignore handling settings also keep it out of the output.
                property.ShouldSerialize = i => false;
                property.Ignored = true;

                property.NullValueHandling = NullValueHandling.Ignore;
                property.DefaultValueHandling = DefaultValueHandling.Ignore;
            }
			
            if (IsIncluded(property.DeclaringType, property.PropertyName))
            {
                // An included member is written with nulls and defaults, even when an attribute
                // such as JsonIgnore had led the base resolver to mark it ignored.
                property.ShouldSerialize = i => true;
                property.Ignored = false;

                property.NullValueHandling = NullValueHandling.Include;
                property.DefaultValueHandling = DefaultValueHandling.Include;
            }

            return property;
        }
    }
}
