/// <summary>
/// Declares a catalog product's fields; ImageUrls is a single string, Price1, Price2 and Rating are
/// floats, and NumberOfRatings is an int.
/// </summary>
public interface ICatalogProductEntity
{
    string  Id { get; set; }
    string  Vendor { get; set; }
    string  Name { get; set; }
    string  ImageUrls { get; set; }
    string  Description { get; set; }
    float   Price1 { get; set; }
    float   Price2 { get; set; }
    string  Type { get; set; }
    bool    OnSale { get; set; }
    float   Rating { get; set; }
    int     NumberOfRatings { get; set; }
    string  Misc { get; set; }
}
