/*
 * Shows one run that is not yet on a path as a list row. Init stores the run node and the target
 * path node id, shows the run's name and asks through aja for the run's type assignments. The
 * reply handler is registered with the run id as its filter. It takes the first assignment's run
 * type, or the default type when nothing usable comes back, and shows that type's name and color.
 * OnAddRunToPath disables its button and sends a CreateRunAssignment message that pairs the path
 * node id with the run id.
 */
using RestService;
using RestIntegration;
using UnityEngine;
using UnityEngine.UI;
using DraraVel.Eventing;

using TMPro;
using FendaTo.Framework;
using Newtonsoft.Json;
using System.Runtime.CompilerServices;

namespace Bubbles_ME.Wiring
{
    public class NonAssignedRunItem : MyMonoBehaviour
    {
        [SerializeField] TMP_Text RunNameText;
        [SerializeField] TMP_Text RunTypeText;
        [SerializeField] Image ColorImage;
        [SerializeField] Button AddToPathButton;

        NodeModel RunModel;
        string RunAssignmentId;
        RunTypeAssignment RunTypeAssignment;
        string PathNodeId;

        public void Init(NodeModel nRun, string pathNodeId, int index)
        {
            RunModel = nRun;
            PathNodeId = pathNodeId;
            if (RunNameText != null)
            {
                RunNameText.text = RunModel.name;
            }
            UpdateRunTypes();

            // The run id is passed as the filter, the same id UpdateRunTypes uses when it sends
            // the request.
            aja.AddMessageListener(GetRunTypeAssignmentCompleted, "GetRunTypeAssignmentCompleted", RunModel.id);
        }

        void UpdateRunTypes()
        {
            aja.SendMessage("GetRunTypeAssignmentsByAssetId", RunModel.id, new object[] { RunModel.id });
        }

        void GetRunTypeAssignmentCompleted(string filter, object[] p)
        {
            SimpleWebResult result = aja.ParseParam<SimpleWebResult>(p, 0);

            // Stays empty when the reply is missing, failed, empty or holds no assignments, so the
            // default run type is shown.
            string runTypeId = "";
            if (result != null && result.isSuccess && !string.IsNullOrEmpty(result.Message))
            {
                RunTypeAssignment[] runTypeAssignments = JsonConvert.DeserializeObject<RunTypeAssignment[]>(result.Message);
                if (runTypeAssignments != null && runTypeAssignments.Length > 0)
                {
                    // Only the first assignment is used; any others in the array are ignored for
                    // both the label and the color.
                    RunTypeAssignment = runTypeAssignments[0];
                    runTypeId = RunTypeAssignment.runTypeId;
                }
            }

            if (RunTypeText != null)
            {
                RunType runType;
                if (string.IsNullOrEmpty(runTypeId))
                    runType = WiringData.DefaultRunType;
                else 
                    runType = WiringData.GetRunTypeById(runTypeId);

                RunTypeText.text = runType.name;
            }
            if (ColorImage != null)
            {
                RunType runType;
                if (string.IsNullOrEmpty(runTypeId))
                    runType = WiringData.DefaultRunType;
                else
                    runType = WiringData.GetRunTypeById(runTypeId);

                ColorImage.color = runType.color.ParseHexToColor(1f);
            }
        }

        public void OnAddRunToPath()
        {
            // Disabled before sending, so repeated clicks do not send the same assignment request
            // again; nothing in this class turns it back on.
            AddToPathButton.interactable = false;
            aja.SendMessage("CreateRunAssignment", new string[] { PathNodeId, RunModel.id });
        }
    }
}
