/// <summary>
/// Lists UI categories in numbered blocks: kitchen and building items from 0 to 14, home decor from
/// 50, office from 100, events 150, landscapes 200, film 250, demos 275 and space packing 300.
/// </summary>
public enum eME_UICategory
{
    Idle,

	Wall,
	Upper, 
    Lower,
    Fridges,
    Ranges,
    Ovens,
    Bubble,
    Door,
    Window,
    Sink,
    Hoods,
    DishWashers,
    Fireplaces,
	Bath,
	
	/// <summary>
	/// Lamps restarts the numbering at 50, so EndTables is 51 and Misc is 62.
	/// </summary>
	Lamps               = 50,
	EndTables,
	Rugs,
	Chairs,
	Beds,
	Tv_Stand,
	Bookshelves,
	DiningTables_Square,
	DiningTables_Round,
	Tv_Mounted,
	Tv_Standing,
	Tv_Entertainment,
	Misc,

	Office_Cubicles		= 100,
	Office_Tables,
	Office_Seating,
	Office_Workstations,
	Office_Furniture,
    Office_Cabinets,

    Events_Trusses      = 150,
    Events_Seating,
    Events_Tables_Rectangular,
    Events_Tables_Round,
    Events_Catering,

    Landscapes_Arizona_Cypress = 200,
    Landscape_Pine_Ponderosa, 
    Landscapes_Boxwood_Trimmed, 
    Landscapes_Boxwood_Natural, 
    Landscapes_Catalpa_Umbrella,
    Landscapes_OakLeafHydrangea,
    Landscapes_OakTree,
    Landscapes_Poplar, 
    Landscapes_Birch,
    Landscapes_Decor,
    Landscapes_Fence,
    Landscapes_Pathing,
    Landscapes_Cacti,

    Film_Chairs = 250,
    Film_Tents,
    Film_Misc,
    Film_Trucks,
    Film_Trailers,
    Film_Vans,
    Film_Camera,

    /// <summary>
    /// Heart_Exterior here is 277, unlike the eME_Modes member of that name.
    /// </summary>
    Demo_Mining_Film = 275,
    Demo_Stadium,
    Heart_Exterior,

    Space_Packing = 300,

    /// <summary>
    /// End follows Space_Packing without an explicit value, so it is 301.
    /// </summary>
    End
}
