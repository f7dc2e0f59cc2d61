using System;
using System.Collections.Generic;
using UnityEngine;
using RestIntegration;
using SimpleJSON;
using DraraVel.Eventing;
using Bubbles.Popups.Navigation;
using UnityEngine.UI;


/// <summary>
/// Orders NodeModels by a list of criteria taken in priority order. Later criteria only break ties
/// left by earlier ones.
/// </summary>
public class NodeSorting : System.Collections.Generic.IComparer<NodeModel>
{
    delegate int Comparision(NodeModel x, NodeModel y);
    private List<Comparision> Sorters;

    /// <summary>
    /// Our comparision function that uses case-insensitive string comparision
    /// </summary>
    private static int CompareHelper(string a, string b, bool isAsc)
    {
        // When isAsc is true, b is compared to a, so the order is reversed and "Z" sorts before
        // "A". When isAsc is false, "A" sorts before "Z".
        if (isAsc)
        {
            return new System.Collections.CaseInsensitiveComparer().Compare(b, a);
        }
        else
        {
            return new System.Collections.CaseInsensitiveComparer().Compare(a, b);
        }
    }

    /// <summary>
    /// We aren't sorting based on enum itself, but we can convert the enums to string representations to achieve our goal.
    /// This is also required if we want to do something such as select a string that is in alphabetical order that we want.
    /// </summary>
    private static string TypeSorter(NodeType type)
    {
        string valueToSort;

        // With a false isAsc these keys put folders first, then projects, then floors, then every
        // other type.
        switch (type)
        {
            case NodeType.Folder:
                valueToSort = "aaa";
                break;
            case NodeType.Project:
                valueToSort = "bbb";
                break;
            case NodeType.Floor:
                valueToSort = "ccc";
                break;
            default:
                valueToSort = "ddd";
                break;
        }

        return valueToSort;
    }

    /// <summary>
    /// Here we take the list of comparison types to enforce their index/order and create the functions which we enforce when using the .Sort function
    /// </summary>
    public NodeSorting(List<ComparisionInfo> sortComparisionTypes)
    {
        if (sortComparisionTypes == null || sortComparisionTypes.Count == 0) 
        {
            Debug.Log($"ERROR: you must provide ordered comparision operators!");
            return;
        }
        Sorters = new List<Comparision>();

        // The list order sets the priority: index 0 is the primary key.
        foreach (var type in sortComparisionTypes)
        {
            Comparision comp = null;

            // Each lambda reads type.isAsc when it runs, not when it is built. Toggling isAsc on
            // the same ComparisionInfo later changes the direction of this comparer.
            switch (type.type)
            {
                case ComparisionInfo.Types.Name:
                    comp = (x, y) => CompareHelper(x.name, y.name, type.isAsc);
                    break;
                case ComparisionInfo.Types.Type:
                    comp = (x, y) => CompareHelper(TypeSorter(x.Type), TypeSorter(y.Type), type.isAsc); 
                    break;
                case ComparisionInfo.Types.Owner:
                    comp = (x, y) => CompareHelper(SharedFileCard.GetOwnerName(x), SharedFileCard.GetOwnerName(y), type.isAsc);
                    break;
            }

            // An unhandled Types value adds a null entry here.
            Sorters.Add(comp);
        }
    }


    /// <summary>
    /// Applies each comparision in order until one tells the nodes apart
    /// </summary>
    public int Compare(NodeModel x, NodeModel y)
    {
        // Returns 0 when every criterion ties, so those nodes keep no defined relative order.
        var result = 0;

        foreach (var comp in Sorters)
        {
            result = comp(x, y);
            if (result != 0) break;
        }

        return result;
    }
}
