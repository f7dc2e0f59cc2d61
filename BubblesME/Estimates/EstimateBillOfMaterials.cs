/*
 * Fills a bill-of-materials popup: it shows the current project and floor names, then builds one
 * group view under the content transform for each item group passed to the popup.
 */
using DraraVel.Eventing;
using RestIntegration.Metadata;
using System.Collections.Generic;
using DraraVel;
using RestIntegration;
using RestService;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Estimates
{
    public class EstimateBillOfMaterials : MonoBehaviour
    {
        [SerializeField] private UIPopup BasePopup;

        [SerializeField] private Transform contentTransform;

        [SerializeField] private GameObject guiGroupPrefab;

        [SerializeField] private TMP_Text projectNameTextField;
        [SerializeField] private TMP_Text floorNameTextField;

        private void Start()
        {
            projectNameTextField.text = UserData.CurrentProjectNode.name;
            floorNameTextField.text = UserData.CurrentFloorNode.name;
           
            // The group data arrives as popup parameter 1. A missing or empty list still leaves
            // the names shown but builds no groups.
            var itemGroupDatas = BasePopup.PopupBase.GetPopupParameter<List<BillOfMatsGroup.ItemGroupData>>(1);
            if (itemGroupDatas == null || itemGroupDatas.Count == 0) return;
            
            foreach (var itemGroupData in itemGroupDatas)
            {
                CreateGUIGroup(itemGroupData);
            }
        }

        private void CreateGUIGroup(BillOfMatsGroup.ItemGroupData itemGroupData)
        {
            // The prefab must carry a BillOfMatsGroup component, whose Init then fills it from the
            // group data.
            BillOfMatsGroup group = Instantiate(guiGroupPrefab, contentTransform).GetComponent<BillOfMatsGroup>();
            group.Init(itemGroupData);
        }
    }
}
