/// <summary>
/// Numbers every placeable item and editing mode, grouped mostly by hundreds: bubbles below 100,
/// walls in the 100s, windows in the 200s, doors in the 300s, and so on up to annotation and
/// security items at 3500. Every member except End has an explicit value, so reordering the
/// declarations does not change any number, but changing a number changes what an int cast
/// produces. The values are not contiguous, so counting from 0 up to End as an int hits many
/// numbers that name no member, while Enum.GetValues returns only the declared ones. An int cast to
/// eME_Modes that matches no member still compiles and runs, but has no name.
/// </summary>
public enum eME_Modes
{
    /// <summary>
    /// Bubble modes take 0 and 1, the lowest values; ePlacingBubbleWorld below is set to 7, so 2 to
    /// 6 name no member.
    /// </summary>
    Bubble_Single    = 0,
    Bubble_Multi     = 1,
    /// <summary>
    /// WallTracing's mode number (Curr_Mode) while bubbles are being placed.
    /// </summary>
    ePlacingBubbleWorld = 7,

    /// <summary>
    /// Wall modes run from 100 to 103, with Wall_Single_Asset as the fourth at 103.
    /// </summary>
    Wall_Chain          = 100,
    Wall_Single         = 101,
    Wall_Curved         = 102,
    Wall_Single_Asset   = 103,

    /// <summary>
    /// The sizes 36, 48 and 60 in these names map to 200, 201 and 202 in order, so the value is not
    /// the size.
    /// </summary>
    Windows_36          = 200,
    Windows_48          = 201,
    Windows_60          = 202,

    /// <summary>
    /// Doors follow the same pattern: Doors_24 is 300 and Doors_60 is 302.
    /// </summary>
    Doors_24            = 300,
    Doors_32            = 301,
    Doors_60            = 302,

    /// <summary>
    /// Lower cabinet variants occupy 400 to 403.
    /// </summary>
    Lowers_Cab               = 400,
    Lowers_Island            = 401,
    Lowers_Tall              = 402,
    Lowers_Island_NoOverhang = 403,

    /// <summary>
    /// Upper cabinets take 500 and 501.
    /// </summary>
    Uppers_Normal    = 500,
    Uppers_Tall      = 501,

    /// <summary>
    /// The 600 block holds both kitchen sinks and bath fixtures, 600 to 604; more sinks and
    /// vanities sit later at 2006 to 2008 and at 2052 and 2053.
    /// </summary>
    Sink_Single             = 600,
    Sink_Double             = 601,
    Bathroom_Tub            = 602,
    Bathroom_Tub_FreeStanding = 603,
    Bathroom_Shower = 604,



    /// <summary>
    /// Ranges take 700 to 703; further range variants sit at 2011 and at 2032 to 2037, outside this
    /// block.
    /// </summary>
    Range_Normal     = 700,
    Range_Induction  = 701,
    Range_CTop       = 702,
    Range_CTop_Induction = 703,

    /// <summary>
    /// Hoods take 800 to 802.
    /// </summary>
    Hood_Normal      = 800,
    Hood_HComb       = 801,
    Hood_Microwave   = 802,


    /// <summary>
    /// Fridges take 900 to 903; Fridge_Wine is separate, at 2044.
    /// </summary>
    Fridge_Top_Frz   = 900,
    Fridge_Bottom_Frz= 901,
    Fridge_Side      = 902,
    Fridge_Side_Bottom_Frz = 903,

    /// <summary>
    /// Dishwashers take 1000 to 1002.
    /// </summary>
    DishWasher_Front_Cntrl = 1000,
    DishWasher_Handle_Cntrl = 1001,
    DishWasher_Top_Cntrl = 1002,

    /// <summary>
    /// Ovens take 1100 and 1101.
    /// </summary>
    Oven_Single      = 1100,
    Oven_Double      = 1101,

    /// <summary>
    /// Floor lamps take 1200 to 1202 and table lamps 1203 to 1205 in the same block.
    /// </summary>
    Lamp_Shaded     = 1200,
    Lamp_Arc        = 1201,
    Lamp_Torch      = 1202,
    Lamp_Table_Shaded     = 1203,
    Lamp_Table_Arc        = 1204,
    Lamp_Table_Torch      = 1205,

    /// <summary>
    /// End tables take 1300 to 1304; further end tables sit at 2022 to 2028.
    /// </summary>
    End_Table_Drawers      = 1300,
    End_Table              = 1301,
    End_Table_Square       = 1302,
    End_Table_Round        = 1303,
    End_Table_Dinning      = 1304,

    /// <summary>
    /// Square dining sets 1400 to 1402 and round ones 1403 to 1405 share one block;
    /// Dining_10_Square is 2021 and Dining_8_Round is 2054, so seat count does not follow numeric
    /// order.
    /// </summary>
    Dining_4_Square  = 1400,
    Dining_6_Square  = 1401,
    Dining_8_Square  = 1402,

    Dining_4_Round  = 1403,
    Dining_6_Round  = 1404,
    Dining_10_Round  = 1405,

    /// <summary>
    /// Rugs take 1500 to 1502.
    /// </summary>
    Rugs_Round       = 1500,
    Rugs_Runner      = 1501,
    Rugs_Square      = 1502,

    /// <summary>
    /// Chairs and sectional sofa pieces take 1600 to 1606; office and event chairs sit in other
    /// blocks.
    /// </summary>
    Chair_Small      = 1600,
    Chair_Medium     = 1601,
    Chair_Large      = 1602,
    Chair_sofa_sectional_center = 1603,
    Chair_sofa_sectional_corner = 1604,
    Chair_sofa_sectional_right  = 1605,
    Chair_sofa_sectional_left   = 1606,

    /// <summary>
    /// Fireplaces take 1700 and 1701.
    /// </summary>
    Fireplace_Insert       = 1700,
    Fireplace_Traditional  = 1701,

    /// <summary>
    /// Beds take 1800 to 1803; Bed_Crib, Bed_Twin and Bed_Full come later at 2012, 2013 and 2047.
    /// </summary>
    Bed_King                    = 1800,
    Bed_Queen                   = 1801,
    Bed_Single                  = 1802,
    Bed_Bunk                    = 1803,

    /// <summary>
    /// TV entries 1900 to 1908 come in three groups of three by mount type, each with sizes 32, 60
    /// and 75; for example, TV_Standing_60 is 1904, the middle of the 1903 to 1905 group.
    /// </summary>
    TV_Entertainment_32         = 1900,
    TV_Entertainment_60         = 1901,
    TV_Entertainment_75         = 1902,
    TV_Standing_32              = 1903,
    TV_Standing_60              = 1904,
    TV_Standing_75              = 1905,
    TV_Mount_32                 = 1906,
    TV_Mount_60                 = 1907,
    TV_Mount_75                 = 1908,    

    /// <summary>
    /// From 2000 to 2063 the values are consecutive but the kinds are mixed, so here the hundreds
    /// digit alone does not tell what kind of item a value is.
    /// </summary>
    Bookshelf_Short             = 2000,
    Bookshelf_Tall              = 2001,
    Bookshelf_Wall              = 2002,    
    Camera_Wall                 = 2003,
    Human_Figure                = 2004,
    Toilet                      = 2005,
    Bath_Sink_Vanity            = 2006,
    Bath_Sink_Vanity_Double     = 2007,
    Bath_Sink_Pedestal          = 2008,
    Appliance_Dryer_FrontLoad   = 2009,
    Appliance_Washer_FrontLoad  = 2010,
    Range_GR366                 = 2011,
    Bed_Crib                    = 2012,
    Bed_Twin                    = 2013,
    Chair_Lounge_BlueDot        = 2014,
    Chair_Lounge_CatPajamas     = 2015,
    Chair_Lounge_Corbu          = 2016,
    Chair_Lounge_Small          = 2017,
    Chair_Lounge_Tangent        = 2018,
    Couch_Large                 = 2019,
    Couch_Medium                = 2020,
    Dining_10_Square            = 2021,
    End_Table_Bassey_Side       = 2022,
    End_Table_Bolia_Story       = 2023,
    End_Table_Bronson_Nightstand = 2024,
    End_Table_Large             = 2025,
    End_Table_Nightstand        = 2026,
    End_Table_Nolan_side        = 2027,
    End_Table_Uhuru_Band        = 2028,
    Office_chair_executive      = 2029,
    Office_desk                 = 2030,
    TV_Monterey_Console         = 2031,
    Range_electric_4burner      = 2032,
    Range_electric_6burner      = 2033,
    Range_gas_4burner           = 2034,
    Range_gas_6burner           = 2035,
    Range_induction_4burner     = 2036,
    Range_induction_6burner     = 2037,
    Stovetop_electric_4burner   = 2038,
    Stovetop_electric_6burner   = 2039,
    Stovetop_gas_4burner        = 2040,
    Stovetop_gas_6burner        = 2041,
    Stovetop_induction_4burner  = 2042,
    Stovetop_induction_6burner  = 2043,
    Fridge_Wine                 = 2044,
    Appliance_WasherDryer_Stacked = 2045,
    Media_Console                 = 2046,
    Bed_Full                      = 2047,
    Chair_Lounge_Barrel           = 2048,
    Couch_Abby_Sofa               = 2049,
    Couch_Corbu_Sofa              = 2050,
    Chair_Lounge_Ottoman          = 2051,
    Sink_Double_Whole             = 2052,
    Sink_Single_Whole             = 2053,
    Dining_8_Round                = 2054,
    Stool_barstool_Aro1519        = 2055,
    Stool_chair_side_Remy         = 2056,
    Outlet_Wall                   = 2057,
    Outlet_Floor                  = 2058,
    Outlet_Ceiling                = 2059,
    Ethernet_Wall                 = 2060,
    Ethernet_Floor                = 2061,
    Ethernet_Ceiling              = 2062,
    AV_Control                    = 2063,

    /// <summary>
    /// Event items take 2100 to 2117: chairs, display cabinets, folding and round tables, a popup
    /// display and trusses.
    /// </summary>
    Chair_Banquet               = 2100,
    Chair_Foldable              = 2101,

    DisplayCabinet_Heated       = 2102,
    DisplayCabinet_Refridgerated= 2103,

    /// <summary>
    /// In these names 4f, 6f and 8f pair with 30 or 40, giving five entries from 2104 to 2108.
    /// </summary>
    Table_Foldable_4f_30        = 2104,
    Table_Foldable_6f_30        = 2105,
    Table_Foldable_6f_40        = 2106,
    Table_Foldable_8f_30        = 2107,
    Table_Foldable_8f_40        = 2108,

    Table_Round_36              = 2109,
    Table_Round_48              = 2110,
    Table_Round_54              = 2111,
    Table_Round_60              = 2112,

    Popup_Display               = 2113,

    Truss_10x8                  = 2114,
    Truss_10x10                 = 2115,
    Truss_10x20_Covered         = 2116,
    Truss_10x20_L_Shaped        = 2117,

    /// <summary>
    /// Film set items run consecutively from 2400 to 2430.
    /// </summary>
    Chafing_Dish                = 2400,
    Directors_Chair_Small       = 2401,
    Directors_Chair_Tall        = 2402,
    Globug                      = 2403,
    Mirror_Makeup               = 2404,
    Cart                        = 2405,
    Space_Heater                = 2406,
    /// <summary>
    /// Table_Folding_6ft at 2407 is a separate member from the Table_Foldable entries at 2105 and
    /// 2106, with a different value.
    /// </summary>
    Table_Folding_6ft           = 2407,
    Tent_10x10_Closed           = 2408,
    Tent_10x10_Open             = 2409,
    Tent_10x15_Closed           = 2410,
    Tent_10x15_Open             = 2411,
    Tent_10x20_Open             = 2412,
    Trash_50gal                 = 2413,
    /// <summary>
    /// Tent_10x20_Closed is 2414, after Trash_50gal, not beside Tent_10x20_Open at 2412.
    /// </summary>
    Tent_10x20_Closed           = 2414,
    Trailer_8Room_HoneyWagon    = 2415,
    Trailer_Luxury              = 2416,
    Trailer_Production          = 2417,
    Trailer_Three_Room          = 2418,
    Trailer_Two_Room            = 2419,
    Trailer_Warddrobe           = 2420,
    Truck_Cargo_Transport       = 2421,
    Truck_Passenger_Transport   = 2422,
    Truck_Catering_Food         = 2423,
    Truck_4Ton                  = 2424,
    Truck_5Ton                  = 2425,
    Truck_4Ton_Izuzu            = 2426,
    Truck_Group                 = 2427,
    /// <summary>
    /// Film_Camera here is 2428, while eME_UICategory has its own Film_Camera with a different
    /// number, so casting one enum's value to the other does not map by name.
    /// </summary>
    Film_Camera                 = 2428,
    Truck_Ford_Lighting         = 2429,
    Truck_Ford_Bronco           = 2430,

    /// <summary>
    /// Space packing entries take 2600 to 2602.
    /// </summary>
    Space_Packing_Group1        = 2600,
    Space_Packing_Group2        = 2601,
    Space_Packing_Space         = 2602,

	/// <summary>
	/// Outdoor decor, planters and fences take 2800 to 2810; the lowercase names are as declared
	/// and are exactly what ToString returns.
	/// </summary>
	firepit_elevated_54in       = 2800,
    firepit_elevated_144in      = 2801,
    firepit_round_brick         = 2802,
    Planter_8in                 = 2803,
    Planter_10in                = 2804,
    planterbox_28in             = 2805,
    planterbox_48in             = 2806,
    planterbox_wineBarrel_27in  = 2807,
    Fence_Stone                 = 2808,
    Fence_Wooden                = 2809,
    Fence_Picket                = 2810,

    /// <summary>
    /// Trees take 2900 to 2922, usually as Mature, Small and Sapling in that order; PinePonderosa
    /// has no Small entry, so OakTree_Mature follows at 2917.
    /// </summary>
    ArizonaCypress_Mature       = 2900,
    ArizonaCypress_Small        = 2901,
    ArizonaCypress_Sapling      = 2902,
    Birch_Mature                = 2903,
    Birch_Small                 = 2904,
    Birch_Sapling               = 2905,
    CatalpaUmbrella_Mature      = 2906,
    CatalpaUmbrella_Small       = 2907,
    CatalpaUmbrella_Sapling     = 2908,
    FringeTree_Mature           = 2909,
    FringeTree_Small            = 2910,
    FringeTree_Sapling          = 2911,
    LombardyPoplar_Mature       = 2912,
    LombardyPoplar_Small        = 2913,
    LombardyPoplar_Sapling      = 2914,
    PinePonderosa_Mature        = 2915,
    PinePonderosa_Sapling       = 2916,
    OakTree_Mature              = 2917,
    OakTree_Small               = 2918,
    OakTree_Sapling             = 2919,
    Poplar_Mature               = 2920,
    Poplar_Small                = 2921,
    Poplar_Sapling              = 2922,
                                
    /// <summary>
    /// Shrubs and cacti take 3100 to 3111, with OakLeaf_Hydrangea at 3108 placed between cactus
    /// entries.
    /// </summary>
    BoxwoodShrub_Trimmed        = 3100,
    BoxwoodShrub_NaturalLarge   = 3101,
    BoxwoodShrub_NaturalSmall   = 3102,
    BoxwoodShrub_Round          = 3103,
    BoxwoodShrub_Square         = 3104,
    BoxwoodHedge_GreenMountain  = 3105,
    Cactus_Small                = 3106,
    Cactus_ClaretCup            = 3107,
    OakLeaf_Hydrangea           = 3108,
    Cactus_AloeVera             = 3109,
    Cactus_AngelWings           = 3110,
    Cactus_Saguaro              = 3111,


    /// <summary>
    /// Office items use sub-blocks: desks and cubicles from 3200, meeting tables from 3250, a chair
    /// at 3300, workstations from 3350 and cabinets from 3400.
    /// </summary>
    Acoustic_Cubicles                   = 3200,
    Cubicle_StyleB_2_Person             = 3201,
    Desk_Reception                      = 3202,
    L_Shaped_Desk_NoWalls               = 3203,
    L_Shaped_Desk_Walls                 = 3204,
    /// <summary>
    /// Rectangular tables step by two chairs, from 3250 with 2 chairs to 3258 with 18; round tables
    /// continue at 3259 to 3261.
    /// </summary>
    Table_Rectangular_2_Chairs          = 3250,
    Table_Rectangular_4_Chairs          = 3251,
    Table_Rectangular_6_Chairs          = 3252,
    Table_Rectangular_8_Chairs          = 3253,
    Table_Rectangular_10_Chairs         = 3254,
    Table_Rectangular_12_Chairs         = 3255,
    Table_Rectangular_14_Chairs         = 3256,
    Table_Rectangular_16_Chairs         = 3257,
    Table_Rectangular_18_Chairs         = 3258,
    Table_Round_2_Chairs                = 3259,
    Table_Round_6_Chairs                = 3260,
    Table_Round_8_Chairs                = 3261,
    Lectern                             = 3262,
    Chair_Office                        = 3300,
    Workstation_2_Spanned_4_Person      = 3350,
    Workstation_4_Person                = 3351,
    Desk_CallCenter                     = 3352,
    Workstation_Quad_4_Person           = 3353,
    Cabinet_Five_Drawer_Lateral         = 3400,
    Cabinet_Five_Drawer_LetterFile      = 3401,

    /// <summary>
    /// From 3402 the block continues consecutively with unrelated entries, such as scenes,
    /// furniture, classroom, library and safety items, up to 3465.
    /// </summary>
    La_Sirena_Exterior                  = 3402,
    Quarry                              = 3403,
    Floor                               = 3404,
    /// <summary>
    /// Heart_Exterior here is 3405, while the member of the same name in eME_UICategory is 277.
    /// </summary>
    Heart_Exterior                      = 3405,


    Long_Bar_Table                      = 3406,
    Bar_Table_Round                     = 3407,
    Bernhardt_Dymen_Table               = 3408,
    BarStool_BluDot_Wicket              = 3409,
    Bench                               = 3410,
    Stool_Vail                          = 3411,
    BluDot_Field_LoungeChair            = 3412,
    Chair_Barrel_Wexler                 = 3413,
    Chair_Lounge_Chiara                 = 3414,
    Wheelchair                          = 3415,
    Coffe_Table_Square                  = 3416,
    Ping_Pong_Table                     = 3417,
    Pillar_Cylindar                     = 3418,
    Pillar_Cube                         = 3419,
    Couch_Medium_L_Shaped               = 3420,
    Couch_Medium_R_Shaped               = 3421,
    Office_L_Shaped_Desk_Left           = 3422,
    Office_L_Shaped_Desk_Right          = 3423,
    Office_Large_Desk                   = 3424,
    CCTV                                = 3425,
    DomeCamera                          = 3426,

    ClassRoom_DeskChair                 = 3427,
    ClassRoom_Table2Chairs              = 3428,
    ClassRoom_TeacherDesk               = 3429,
    Library_Table2Chairs                = 3430,
    Library_Table4Chairs                = 3431,
    Library_Table6Chairs                = 3432,
    Library_Chair                       = 3433,
    Library_ShelfShort                  = 3434,
    Library_ShelfShortSide              = 3435,
    Library_ShelfShortBack              = 3436,
    Library_ShelfTall                   = 3437,
    Library_ShelfTallSide               = 3438,
    Library_ShelfTallBack               = 3439,
    Library_ShelfCubes                  = 3440,
    Cafeteria_Table                     = 3441,
    Cafeteria_TableConvertableSingle    = 3442,
    Cafeteria_TableCircle               = 3443,
    Lockers_Lockers                     = 3444,
    Chair_Chair1                        = 3445,
    Chair_Chairs3                       = 3446,
    Chair_Chairs5                       = 3447,
    Chair_Chairs10                      = 3448,

    /// <summary>
    /// Safety and security markers take 3449 to 3465.
    /// </summary>
    SafetyAndSecurity_FireAlarm         = 3449,
    SafetyAndSecurity_FireExtinguisher  = 3450,
    SafetyAndSecurity_MedKit            = 3451,
    SafetyAndSecurity_WaterShutOff      = 3452,
    SafetyAndSecurity_ElectricalShutOff = 3453,
    SafetyAndSecurity_FACE              = 3454,
    SafetyAndSecurity_Sprinkler         = 3455,
    SafetyAndSecurity_FirePump          = 3456,
    SafetyAndSecurity_FireRiser         = 3457,
    SafetyAndSecurity_KeyBox            = 3458,
    SafetyAndSecurity_Defibrillator     = 3459,
    SafetyAndSecurity_Exit_US           = 3460,
    SafetyAndSecurity_Exit_RunningManUp = 3461,
    SafetyAndSecurity_Exit_RunningManLeft = 3462,
    SafetyAndSecurity_BallisticWall     = 3463,
    SafetyAndSecurity_Locked            = 3464,
    SafetyAndSecurity_UnLocked          = 3465,
    /// <summary>
    /// Annotation text and security hardware start at 3500 and end at 3503.
    /// </summary>
    AnnotationText                      = 3500,
    SecurityBadgeScanner                = 3501,
    SecurityAtIt_Server                 = 3502,
    SecurityAtIt_Switch                 = 3503,

    /// <summary>
    /// End has no explicit value, so it is 3504, one past SecurityAtIt_Switch, and it is larger
    /// than every other member.
    /// </summary>
    End
}
