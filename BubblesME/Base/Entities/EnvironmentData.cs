/*
 * Holds an environment name and the base URL for its endpoints as two settable string properties,
 * with nothing beyond that.
 */
using System;

namespace Base.Entities
{
	/// <summary>
	/// A create-to-order helper class allowing Json Deserialization of environmental data
	/// </summary>
    //==================================================================================================================
    public class EnvironmentData
    {
        public string Environment { get; set; }
        public string EndPointBaseUrl { get; set; }
    }
}
