/*
 * Declares a catalog with a long Id, a Name and a list of groups.
 */
using System.Collections.Generic;

public interface ICatalogEntity
{
    List<CatalogGroupEntity> Groups { get; set; }
    long Id { get; set; }
    string Name { get; set; }
}
