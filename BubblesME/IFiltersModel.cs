/*
 * Wraps one settable list of FilterModel entries, the top level of the filters.
 */
using System.Collections.Generic;

public interface IFiltersModel
{
    List<FilterModel> Filters { get; set; }
}
