/*
 * Keeps outlined objects in lists grouped by outline Color and strips their ObjOutline components
 * on request. previousOutlines is a working reference that each removal method points at one
 * group's list, so removing from it changes that group directly. The removal methods destroy every
 * ObjOutline in an object's hierarchy and then drop the object from its list.
 * OutlineSelectedObject only updates the current color and the raycastObject choice, and the
 * outline color and width start from the OutlineFill material loaded from Resources in Awake.
 */
using System.Collections.Generic;
using UnityEngine;

public class OutlineObjects : MonoBehaviour
{
    #region Variables

    Material outlineMaterial = null;

    private static OutlineObjects instance;

    float outlineWidth;
    Color outlineColor;
    bool isApplianceObj;

    GameObject raycastObject;

    public List<GameObject> previousOutlines = new List<GameObject>();

    /// <summary>
    /// Keys are compared as whole Color values, so a group is found only with an exactly equal
    /// color.
    /// </summary>
    public Dictionary<Color, List<GameObject>> outlineColorGroup = new Dictionary<Color, List<GameObject>>();

    #endregion

    #region Properties

    public static OutlineObjects Instance
    {
        get { return instance; }
    }

    #endregion

    void Awake()
    {
        instance = this;
        outlineMaterial = Resources.Load("Materials/OutlineFill", typeof(Material)) as Material;

        outlineColor = outlineMaterial.GetColor("_OutlineColor");
        outlineWidth = outlineMaterial.GetFloat("_OutlineWidth");
    }

    void OnDestroy()
    {
        instance = null;
    }

    public void OutlineSelectedObject(GameObject selectedObject, bool clearPrevious, Color color)
    {
        if (selectedObject == null)
            return;
        if (outlineMaterial == null)
            outlineMaterial = Resources.Load("Materials/OutlineFill", typeof(Material)) as Material;

        //if there is a color param fill use it

        if (color != Color.white)
        {
            // White means no override, so the current outline color stays.
            outlineColor = color;
        }
        // Objects that have children and are not tagged Wall, Window, Door or Pole become
        // raycastObject, and all other objects clear it.
        if (selectedObject.tag != "Wall" && selectedObject.tag != "Window" && selectedObject.tag != "Door" && selectedObject.tag != "Pole" && selectedObject.transform.childCount > 0)
        {
            raycastObject = selectedObject;
            if (selectedObject.transform.childCount > 0)
            {
                selectedObject = selectedObject.transform.GetChild(0).gameObject;
                return;
            }

        }
        else
        {
            raycastObject = null;
            
        }
    }

	public void RemoveOutline(GameObject outlinedObject)
	{
		// Destroys the outlines on the object and its children, then removes the object from
		// whichever list previousOutlines references at that moment.
		foreach (ObjOutline go in outlinedObject.GetComponentsInChildren<ObjOutline>())
		{
			DestroyImmediate(go);
		}
        previousOutlines.Remove(outlinedObject);
    }
    public void RemoveObjectOutlines(Color color)
    {
        List<GameObject> outlineList;
        // Gets the group for this color or registers a new empty one, so later calls for the same
        // color share one list.
        if (outlineColorGroup.TryGetValue(color, out outlineList))
        {
            previousOutlines = outlineList;
        }
        else
        {
            previousOutlines = new List<GameObject>();
            outlineColorGroup.Add(color, previousOutlines);
        }

        // Walks backwards so that RemoveAt does not shift entries not yet visited. Destroyed
        // objects compare equal to null and are simply dropped.
        for (int i = previousOutlines.Count - 1; i >= 0; i--)
        {
            if (previousOutlines[i] == null)
            {
                previousOutlines.RemoveAt(i);
                continue;
            }
            // Objects tagged Wall, Pole, Window or Door keep their outlines and stay in the group.
            if (previousOutlines[i].tag != "Wall" && previousOutlines[i].tag != "Pole" && previousOutlines[i].tag != "Window" && previousOutlines[i].tag != "Door")
            {
                foreach (ObjOutline go in previousOutlines[i].GetComponentsInChildren<ObjOutline>())
                {
                    DestroyImmediate(go);
                }
                previousOutlines.RemoveAt(i);
            }
        }

    }
    public void RemoveAllOutlines()
    {
        // Only the lists change, not the dictionary, so enumerating the dictionary stays valid.
        // Every group ends empty, including walls and doors.
        foreach (KeyValuePair<Color, List<GameObject>> goCollection in outlineColorGroup)
        {
            previousOutlines = goCollection.Value;
            for (int i = previousOutlines.Count - 1; i >= 0; i--)
            {
                if (previousOutlines[i] == null)
                {
                    previousOutlines.RemoveAt(i);
                    continue;
                }
                else
                {
                    foreach (ObjOutline go in previousOutlines[i].GetComponentsInChildren<ObjOutline>())
                    {
                        DestroyImmediate(go);
                    }
                    previousOutlines.RemoveAt(i);
                }

            }
        }

    }

    /// <summary>
    /// Method used to remove outline from multiple selection.
    /// </summary>
    public void RemoveAllOutlines(Color color, GameObject selectedObject)
    {
        List<GameObject> outlineList;

        foreach (KeyValuePair<Color, List<GameObject>> goCollection in outlineColorGroup)
        {

            previousOutlines = goCollection.Value;
            // First strips selectedObject from every group that holds it. RemoveOutline removes it
            // from that group because previousOutlines was just pointed there.
            if (previousOutlines.Contains(selectedObject))
            {
                foreach (ObjOutline go in selectedObject.GetComponentsInChildren<ObjOutline>())
                {
                    DestroyImmediate(go);
                }
                RemoveOutline(selectedObject);
            }

        }
        if (outlineColorGroup.TryGetValue(color, out outlineList))
        {
            previousOutlines = outlineList;
        }
        else
        {
            previousOutlines = new List<GameObject>();
            outlineColorGroup.Add(color, previousOutlines);
        }


        // Then empties the group for the color entirely, with no tag exceptions.
        for (int i = previousOutlines.Count - 1; i >= 0; i--)
        {
            if (previousOutlines[i] == null)
            {
                previousOutlines.RemoveAt(i);
                continue;
            }
            else
            {
                foreach (ObjOutline go in previousOutlines[i].GetComponentsInChildren<ObjOutline>())
                {
                    DestroyImmediate(go);
                }
                previousOutlines.RemoveAt(i);
            }

        }
    }

    public void RemoveAllOutlines(Color color)
    {
        List<GameObject> outlineList;


        // If the color has no group, previousOutlines keeps the list it pointed to before, and
        // that list is emptied instead.
        if (outlineColorGroup.TryGetValue(color, out outlineList))
        {
            previousOutlines = outlineList;
        }

        for (int i = previousOutlines.Count - 1; i >= 0; i--)
        {
            if (previousOutlines[i] == null)
            {
                previousOutlines.RemoveAt(i);
                continue;
            }
            else
            {
                foreach (ObjOutline go in previousOutlines[i].GetComponentsInChildren<ObjOutline>())
                {
                    DestroyImmediate(go);
                }
                previousOutlines.RemoveAt(i);
            }

        }
    }
}
