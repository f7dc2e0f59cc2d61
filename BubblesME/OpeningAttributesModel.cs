/*
 * Holds opening attributes as string key-value pairs; KeyValuePairs is null until assigned.
 */
using System.Collections.Generic;

public class OpeningAttributesModel
{
    public Dictionary<string, string> KeyValuePairs { get; set; }
    public OpeningAttributesModel() { }
}
