using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One filter node, deserialised from JSON, possibly with nested sub filters.
/// </summary>
public class FilterModel : IFilterModel
{
    public string Name { get; set; }

    public string Filter { get; set; } //This is the word sent to IG

    public string SearchParam { get; set; } //This is the textfile used for seraching

    public List<FilterModel> SubFilter { get; set; }

    public FilterModel()
    {

    }

}
