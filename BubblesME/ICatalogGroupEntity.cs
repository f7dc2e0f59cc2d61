/*
 * Declares a catalog group with string ids and texts, a product list and a ColorModel.
 */
using System.Collections.Generic;

public interface ICatalogGroupEntity
{
    string  Id { get; set; }
    string  CatalogId { get; set; }
    string  Message { get; set; }
    string  Title { get; set; }
    List<CatalogProductEntity> Products { get; set; }
    ColorModel Color { get; set; }
}
