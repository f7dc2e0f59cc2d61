/*
 * Lays out one category block in the summary: it sets the heading, grows its frame for the option
 * count and creates one MaterialGroupItem per option, returning them keyed by option id so
 * EstimateMaterials can fill their cells.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using FendaTo.Framework;
using Bubbles_ME;
using Bubbles_ME_Data;
using Newtonsoft.Json;
using UnityExtensionMethods;

namespace Estimates
{
    public class MaterialGroup : MyMonoBehaviour
    {
        [SerializeField]
        RectTransform Frame;
        [SerializeField]
        TextMeshProUGUI Name;
        [SerializeField]
        GameObject ItemPrefab;
        [SerializeField]
        Transform Content;
        [SerializeField]
        float HeightMod;

        /// <summary>
        /// Entry point used by EstimateMaterials right after instantiation; the returned dictionary
        /// is how the caller reaches each row.
        /// </summary>
        public Dictionary<string, MaterialGroupItem> Init(CategoryData categoryData, string catName)
        {
            Name.text = catName;
            return CreateItems(categoryData);
        }
        
        Dictionary<string, MaterialGroupItem> CreateItems(CategoryData categoryData)
        {
            Dictionary<string, MaterialGroupItem> retVal = new Dictionary<string, MaterialGroupItem>();
            Dictionary<string, OptionData> options = EstimateData.GetModeCategoryOptionById(categoryData.id);

            //Frame
            float frameSizeY = Frame.sizeDelta.y + HeightMod * options.Count;
            // Height grows by HeightMod per option added to the prefab's base height; calling this
            // twice would grow it again.
            Frame.sizeDelta = new Vector2(Frame.sizeDelta.x, frameSizeY);

            int counter = 0;
            foreach (KeyValuePair<string, OptionData> optionKeyVal in options)
            {
                GameObject go = Instantiate(ItemPrefab, Content);
                MaterialGroupItem item = go.GetComponent<MaterialGroupItem>();

                // The flag is true for the first, third, fifth row and so on, alternating by
                // position.
                int idx = counter++ % 2;
                item.Init(categoryData, optionKeyVal.Value, idx == 0);

                retVal.Add(optionKeyVal.Key, item);
            }

            return retVal;
        }
    }
}
