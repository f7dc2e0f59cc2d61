using DraraVel;
using DraraVel.Eventing;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using FendaTo.Framework;

namespace Bubbles_ME.Wiring
{
    /// <summary>
    /// Colours the dropdown item rows once, after the list has been built, and then switches itself
    /// off.
    /// </summary>
    public class DropdownItemManager : MyMonoBehaviour
    {
        [SerializeField] bool ShowOptionImage;
        [SerializeField] GameObject DropdownCaptionImage;
        [SerializeField] Transform Content;

        void LateUpdate()
        {
            DropdownCaptionImage.SetActive(ShowOptionImage);

            // In the dropdown's order: sorted by name, with the default type first.
            List<RunType> runTypes = WiringData.GetAllRunTypes().OrderBy(runType => runType.name).ToList();
            runTypes.Insert(0, WiringData.DefaultRunType);
            // Row i+1 matches run type i because the first child of Content is skipped.
            for (int i = 0; i < runTypes.Count; ++i)
            {
                if (Content.childCount > 1)
                {
                    GameObject itemGo = Content.GetChild(i + 1).gameObject;
                    if(itemGo != null)
                    {
                        itemGo.GetComponent<DropdownItemData>().SetItemColor(ShowOptionImage, runTypes[i].color);
                    }
                }
            }

            // Disabling stops LateUpdate, so the colouring runs only once per enable.
            enabled = false;
        }
    }
}
