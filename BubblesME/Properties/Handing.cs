/*
 * Shows the handing panel for one door: it activates the configuration objects and
 * opening-mechanism editors whose id matches a mechanism id, and sets the footer buttons to suit.
 * Start binds the panel to the door in Properties.Node and registers for two messages. Each
 * message handler re-reads Properties.Node, redraws through ShowOpeningMechanism and writes the
 * chosen mechanism back to the door. ResetConfigs is the state the handlers share: binding a
 * different door clears it, so the next mechanism message only redraws, and each handled message
 * sets it, so later changes also reset every editor's attributes.
 */
using UnityEngine;
using static BaseDoorController;
using static Estimates.EstimateData;
using static Taxonomy.TaxonomyHelper;

namespace Properties
{
    public class Handing : MyMonoBehaviour
    {
        [SerializeField]
        private string Key;
        [SerializeField]
        private Properties Properties;
        [SerializeField]
        private OpeningHandingConfiguration[] Configurations;
        [SerializeField]
        private OpeningMechanism[] OpeningMechanisms;
        [SerializeField]
        private GameObject[] FooterButtons;

        /// <summary>
        /// Looked up from Key in Start; OpeningSetDoor uses it as the fallback id.
        /// </summary>
        private string DefaultMechanism;

        public BaseDoorController Node;
        public bool IsReady;
        public bool ResetConfigs;

        public object EstmateData { get; private set; }

        private void Start()
        {
            Node = (BaseDoorController)Properties.Node;
            aja.AddMessageListener(OpeningSetMechanism, "OpeningSetMechanism");
            aja.AddMessageListener(OpeningSetAttribute, "OpeningSetAttribute");
            DefaultMechanism = GetOpeningAttributeDefaultId(Key);
            ResetConfigs = false;
            // The default mechanism is drawn first, so the panel is set up even when no door is
            // bound.
            ShowOpeningMechanism(DefaultMechanism, false);

            if (Node != null)
            {
                // When the door has no stored value, this falls back to the second entry of
                // Door_HandingMechanismIds, not to DefaultMechanism as OpeningSetDoor does.
                var mechanismId = Node.GetObjectProperty<string>(
                    Door_HandingMechanismId,
                    Door_HandingMechanismIds[1]
                    );

                if (mechanismId != DefaultMechanism)
                {
                    ShowOpeningMechanism(mechanismId);
                }
                // Resets start enabled only on a door without a mechanism; on a door with one, the
                // first message (the panel's dropdown showing the stored value) keeps its attributes.
                ResetConfigs = Node.Mechanism == BaseDoorController.OpeningMechanisms.None;
            }
        }

        public void OnFlipFrame()
        {
            // Properties.Node can change while this panel stays alive, so the cached door is
            // refreshed before it is used.
            if(Node != Properties.Node)
            {
                Node = (BaseDoorController)Properties.Node;
            }
            Node.FlipDoorFrame();
        }

        public void OnFlipPanels()
        {
            Debug.Log("Flip Panels");
        }

        public void OpeningSetDoor()
        {
            // Each editor is marked ready before its own OpeningSetDoor runs; the panel is then
            // redrawn for the door's stored mechanism without resetting attributes.
            foreach (var item in OpeningMechanisms)
            {
                item.IsReady = true;
                item.OpeningSetDoor();
            }

            if (Node != null)
            {
                var mechanismId = Node.GetObjectProperty<string>(
                    Door_HandingMechanismId,
                    DefaultMechanism
                    );

                ShowOpeningMechanism(mechanismId);
            }
        }

        private void OpeningSetAttribute(string filter, object[] p)
        {
            // Binding a new door clears ResetConfigs, so the first message for that door redraws
            // without wiping the attributes it already has.
            if (Node != Properties.Node)
            {
                Node = (BaseDoorController)Properties.Node;
                ResetConfigs = false;
            }

            // Only messages whose first parameter is the handing mechanism key are handled; the
            // second parameter is the mechanism id.
            if (aja.ParseParam<string>(p, 0) == Door_HandingMechanismId)
            {
                var value = aja.ParseParam<string>(p, 1);
                ShowOpeningMechanism(value, ResetConfigs);
                // The door's mechanism is written only when attributes were reset, and it is
                // mapped from the id by MapDoorMechanismIdToOpeningMechanism rather than taken
                // from the option's enum value.
                if (ResetConfigs)
                {
                    Node.Mechanism = MapDoorMechanismIdToOpeningMechanism(value);
                }
                ResetConfigs = true;
            }
        }

        private void OpeningSetMechanism(string filter, object[] p)
        {
            if (Node != Properties.Node)
            {
                Node = (BaseDoorController)Properties.Node;
                ResetConfigs = false;
            }

            if (aja.ParseParam<string>(p, 0) == Door_HandingMechanismId)
            {
                var value = aja.ParseParam<string>(p, 1);
                ShowOpeningMechanism(value, ResetConfigs);

                // Unlike OpeningSetAttribute, this always updates the door, casting the option's
                // enum value straight to OpeningMechanisms.
                int selected = GetOpeningOptionEnumValue(value);
                Node.Mechanism = (BaseDoorController.OpeningMechanisms)selected;
                ResetConfigs = true;
            }
        }

        private void ShowOpeningMechanism(string value, bool reset = false)
        {
            bool configFound = false;
            // The enum value drives only the fallback and footer choices; objects are matched on
            // the string id.
            BaseDoorController.OpeningMechanisms value_enum = (BaseDoorController.OpeningMechanisms)GetOpeningOptionEnumValue(value);

            // Every configuration is hidden first and any whose id equals value is shown, so more
            // than one can end up active.
            foreach (var item in Configurations)
            {
                item.gameObject.SetActive(false);
                if (item.OpeningMechanismId == value)
                {
                    item.gameObject.SetActive(true);
                    configFound = true;
                }
            }

            // The last configuration is the fallback shown when no id matched, so the array must
            // be non-empty whenever value is not None; for None it keeps the state the loop left.
            if(value_enum != BaseDoorController.OpeningMechanisms.None)
                Configurations[Configurations.Length - 1].gameObject.SetActive(!configFound);
            
            foreach (var item in OpeningMechanisms)
            {
                // Attributes are reset on every editor, hidden ones included, before their
                // visibility is set.
                if (reset)
                {
                    item.ResetAttributes();
                }
                item.gameObject.SetActive(item.OpeningMechanismId == value);
            }

            // FooterButtons needs at least two entries: the first shows only for Sliding_Bypass,
            // the second for every other mechanism, and None hides both.
            FooterButtons[0].SetActive(value_enum == BaseDoorController.OpeningMechanisms.Sliding_Bypass);
            FooterButtons[1].SetActive(value_enum != BaseDoorController.OpeningMechanisms.Sliding_Bypass);

            if (value_enum == BaseDoorController.OpeningMechanisms.None)
            {
                FooterButtons[0].SetActive(false);
                FooterButtons[1].SetActive(false);
            }
        }
    }
}
