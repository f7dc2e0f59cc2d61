/*
 * Declares a named filter with a search parameter and a list of nested subfilters.
 */
using System.Collections.Generic;

public interface IFilterModel
{
    string Name { get; set; }
    string Filter { get; set; }
    string SearchParam { get; set; }
    List<FilterModel> SubFilter { get; set; }
}
