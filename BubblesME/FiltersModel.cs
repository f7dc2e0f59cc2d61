/*
 * Root list of top-level filters, deserialized from the catalog payload.
 */
using System.Collections.Generic;
using UnityEngine;

public class FiltersModel : IFiltersModel
{
    public List<FilterModel> Filters { get; set; }

    public FiltersModel()
    {

    }

}
