/*
 * Defines the data shapes of a catalog read from a REST GET endpoint: a catalog holds groups, and
 * each group holds products. The members are settable properties named after the response fields,
 * so a JSON deserializer such as Newtonsoft.Json can fill them. CatalogProductEntity also carries
 * two NonSerialized fields, DesignBoardId and Texture, that sit outside the listed response
 * properties.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

//REST:GET:  /cocreate/Catalogs/{CatalogId}?countryId={countryId}&selectedCurrencyId={selectedCurrencyId}&showZeroPriceProducts={showZeroPriceProducts}'
public class CatalogEntity : ICatalogEntity
{
    public long Id { get; set; }
    public string Name { get; set; }
    public List<CatalogGroupEntity> Groups { get; set; }

    public CatalogEntity() { }
}


//REST:GET:  /cocreate/Catalogs/{CatalogId}?countryId={countryId}&selectedCurrencyId={selectedCurrencyId}&showZeroPriceProducts={showZeroPriceProducts}'
public class CatalogGroupEntity : ICatalogGroupEntity
{
    public string Id { get; set; }
    public string CatalogId { get; set; }
    public string Title { get; set; }
    public string Title2 { get; set; }
    public string Message { get; set; }
    public List<CatalogProductEntity> Products { get; set; }
    public ColorModel Color { get; set; }

    public CatalogGroupEntity() { }
}


//REST:GET:  /cocreate/Catalogs/{CatalogId}?countryId={countryId}&selectedCurrencyId={selectedCurrencyId}&showZeroPriceProducts={showZeroPriceProducts}'
public class CatalogProductEntity : ICatalogProductEntity
{
    public CatalogProductEntity() { }

    /// <summary>
    /// Plain fields kept beside the response data; Texture starts as null until something assigns
    /// it.
    /// </summary>
    [NonSerialized]
    public int DesignBoardId;
    [NonSerialized]
    public Texture2D Texture = null;

    public string Id { get; set; }
    public string CatalogId { get; set; }
    public string Vendor { get; set; }
    public string Name { get; set; }
    public string ImageUrls { get; set; }
    public float Price1 { get; set; }
    public float Price2 { get; set; }
    public string Type { get; set; }
    public bool OnSale { get; set; }
    public string Description { get; set; }
    public float Rating { get; set; }
    public int NumberOfRatings { get; set; }
    public string Misc { get; set; }
    public bool AddedToCart { get; set; }
    public bool Purchased { get; set; }
}
