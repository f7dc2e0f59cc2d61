/*
 * Shapes for the ribbon JSON: each mode name maps to a library of toggle prefab names and a count
 * before scrolling.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

public class RibbonModel
{
    public string Name { get; set; }
}
public class RibbonLibrary
{
    public string Name { get; set; }
    public List<RibbonModel> LibraryToggles { get; set; }
    public int MaxToggleBeforeScroll;
}

public class RibbonLibraryModes
{
    public Dictionary<string, RibbonLibrary> Libraries { get; set; }
}
