/*
 * Hides every library panel in Awake and registers for ActivatePanel messages, each of which shows
 * the panel at the index given as the first parameter.
 */
using UnityEngine;
using DraraVel;
using DraraVel.Eventing;
using DraraVel.Context;

public class RibbonLibraryManager : MyMonoBehaviour
{
    [SerializeField]
    private GameObject[] LibraryPanels;

    void Awake()
    {
        foreach(GameObject go in LibraryPanels)
        {
            go.SetActive(false);
        }
        aja.AddMessageListener(ActivatePanel, "ActivatePanel");
    }

    void Start()
    {

    }


    void ActivatePanel(string filter, object[] parameters)
    {
        if (parameters != null && parameters.Length > 0)
        {
            // The parameter must be a boxed int within the array's range, or the cast or indexing
            // throws; other panels keep their state.
            int panelIndex = (int)parameters[0];
            LibraryPanels[panelIndex].SetActive(true);

        }

    }
}
