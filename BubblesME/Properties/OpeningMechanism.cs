/*
 * Keeps a door node's opening configuration, handing and keyed settings in step with a properties
 * panel. Start caches the door from Properties and registers message handlers. Incoming messages
 * write attribute strings onto Node through SetObjectProperty and update its Opening, Handing or
 * KeyedDoor values. ShowConfigurations activates the configuration panel matching the current
 * opening, and ForceRightHanding fills the right-leaf labels from the stored left-leaf value.
 * OnFlipFrame and every handler except OpeningSetDoor use Node without a null check, so a door
 * must be cached before messages arrive.
 */
using UnityEngine;
using System;
using DG.Tweening;
using DraraVel;
using TMPro;
using FendaTo.Framework;
using DraraVel.Eventing;
using System.Linq;
using Estimates;
using FendaTo;

using UnityEngine.UI;
using static Taxonomy.TaxonomyHelper;

namespace Properties
{
    public class OpeningMechanism : MyMonoBehaviour

    {
        public string OpeningMechanismId;
        public string ConfigurationId;

        [SerializeField]
        Properties Properties;
        [SerializeField]
        GameObject Single;
        [SerializeField]
        GameObject Double;
        [SerializeField]
        GameObject[] Configurations;

        [SerializeField]
        AttributeInput DoubleLeftAttribute;
        [SerializeField]
        TextMeshProUGUI DoubleRight;
        [SerializeField]
        TextMeshProUGUI DoubleEgressRight;
        [SerializeField]
        AttributeInput[] Attributes;
        [SerializeField]
        int SingleAttributeIndex;
        [SerializeField]
        int DoubleLeftAttributeIndex;
        [SerializeField]
        int DoubleEgressLeftAttributeIndex;
        [SerializeField]
        bool SkipHanding;

        /// <summary>
        /// The door being edited; it is replaced only when OpeningSetDoor parses a
        /// BaseDoorController.
        /// </summary>
        BaseDoorController Node;
        /// <summary>
        /// Until this is true, OpeningSetDoor updates Node without refreshing the configuration
        /// panels.
        /// </summary>
        public bool IsReady;

        /// <summary>
        /// True when Properties.Node differed from the cached Node at the last public
        /// OpeningSetDoor call; Start and OpeningSetConfiguration clear it.
        /// </summary>
        public bool NewNode;

        private void Start()
        {
            Node = (BaseDoorController)Properties.Node;
            aja.AddMessageListener(OpeningSetDoor, "ME_ASSET_NODE_SELECTED");
            aja.AddMessageListener(OpeningSetConfiguration, "OpeningSetConfiguration");
            aja.AddMessageListener(OpeningSetHanding, "OpeningSetHanding");
            aja.AddMessageListener(OpeningSetActive, "OpeningSetActive");
            aja.AddMessageListener(OpeningSetKeyed, "OpeningSetKeyed");
            NewNode = false;
        }
        void OnEnable()
        {
            OpeningSetDoor("", null);
            // Invoke finds the method by name and runs it one second later, so renaming
            // ShowConfigurations silently breaks this refresh.
            Invoke("ShowConfigurations", 1);
        }

        public void OpeningSetDoor()
        {
            // The comparison must happen before the overload below can replace the cached door.
            NewNode = Node != (BaseDoorController)Properties.Node;
            Debug.Log($"<color=white>OpeningMechanism {this.gameObject.name} - Opening Set Door NewNode [{this.NewNode}]</color>");
            OpeningSetDoor("", null);
        }

        void ShowConfigurations()
        {

            // Every panel is hidden first, then the one whose index equals the Opening enum value
            // is shown. For example, Opening cast to 1 with three panels shows Configurations[1],
            // and a value of 3 or more leaves them all hidden.
            if (Configurations != null)
            {
                foreach (GameObject obj in Configurations)
                {
                    obj.SetActive(false);
                }
                if (Node != null && (int)Node.Opening < Configurations.Length)
                {
                    Configurations[(int)Node.Opening].SetActive(true);
                }
            }
        }

        void OpeningSetDoor(string filter, object[] p)
        {
            // The as cast turns a non-door node into null, so selecting a non-door keeps the
            // previous door.
            var node = aja.ParseParam<BaseNodeController>(p, 0) as BaseDoorController;
            if (node != null)
            {
                Node = node;
                if (Node != null && IsReady && Configurations.Length > 0)
                {
                    ShowConfigurations();
                }
            }
        }

        /// <summary>
        /// Delegates to the door, so Node must already be set.
        /// </summary>
        public void OnFlipFrame()
        {
            Node.FlipDoorFrame();
        }

        void OpeningSetConfiguration(string filter, object[] p)
        {
            string mechanismId = aja.ParseParam<string>(p, 0);
            string attributeValue = aja.ParseParam<string>(p, 1);
            // The option string is mapped to an integer and cast straight to the enum.
            BaseDoorController.DoorOpening openingType = (BaseDoorController.DoorOpening)EstimateData.GetOpeningOptionEnumValue(attributeValue);

            // reset other attributes
            if (Node.Opening != openingType)
            {
                Debug.Log("ResetAttributes");
                // Starting at 1 skips input 0, the configuration, so the reset leaves Node.Opening
                // and the Single/Double panels untouched; the new opening is applied below.
                ResetAttributes(1);
            }
            NewNode = false;

            // Only the instance whose ConfigurationId matches, and only while it is visible,
            // stores the value and the opening. Other instances still refresh their panels and
            // right-hand labels.
            if (mechanismId == ConfigurationId && this.gameObject.activeInHierarchy)
            {
                Node.SetObjectProperty<string>(mechanismId, attributeValue);
                Node.Opening = openingType;
            }
            if (Configurations.Length > 0)
            {
                ShowConfigurations();
            }

            // Right-hand labels are refreshed only when the DoubleRight label is assigned.
            if (DoubleRight != null)
            {
                ForceRightHanding(attributeValue);
            }
        }

        void OpeningSetHanding(string filter, object[] p)
        {
            string mechanismId = aja.ParseParam<string>(p, 0);
            string attributeValue = aja.ParseParam<string>(p, 1);
            BaseDoorController.DoorHanding handingType = (BaseDoorController.DoorHanding)EstimateData.GetOpeningOptionEnumValue(attributeValue);

            // The value is stored twice, under the message's id and under the fixed OpeningHanding
            // key.
            Node.SetObjectProperty<string>(mechanismId, attributeValue);
            Node.SetObjectProperty<string>("OpeningHanding", attributeValue);
            Node.Handing = handingType;
            if (Configurations.Length > 0)
            {
                ShowConfigurations();
            }

            if (DoubleRight != null)
            {
                ForceRightHanding(attributeValue);
            }
        }

        void OpeningSetActive(string filter, object[] p)
        {
        }
        void OpeningSetKeyed(string filter, object[] p)
        {
            string mechanismId = aja.ParseParam<string>(p, 0);
            string attributeValue = aja.ParseParam<string>(p, 1);
            bool keepValue = aja.ParseParam<bool>(p, 2);

            Node.SetObjectProperty<string>(mechanismId, attributeValue);


            // A single-door keyed value changes KeyedDoor only while Opening is Single; otherwise
            // the value is stored and nothing else happens.
            if (mechanismId == Door_HandingSingleKeyedId)
            {
                string configurationType = Node.GetObjectProperty<string>(Door_ConfigurationId_HingedMechanisms, Door_ConfigurationAttributeIds[0], false);
                if (Node.Opening == BaseDoorController.DoorOpening.Single)
                {
                    Node.KeyedDoor = MapDoorHandingKeyedIdToDoorHandingKeyed(configurationType, attributeValue, "", "");
                }
            }
            if (mechanismId == Door_HandingDoubledKeyedLeftId || mechanismId == Door_HandingDoubledKeyedRightId)
            {
                string configurationType = Node.GetObjectProperty<string>(Door_ConfigurationId_HingedMechanisms, Door_ConfigurationAttributeIds[0], false);
                if (Node.Opening != BaseDoorController.DoorOpening.Single)
                {
                    // A double door needs both leaves, so the other leaf's stored value is read
                    // back and combined with the new value. That read defaults to the first keyed
                    // attribute id.
                    if (mechanismId == Door_HandingDoubledKeyedLeftId)
                    {
                        //old value
                        string rightValue = Node.GetObjectProperty<string>(Door_HandingDoubledKeyedRightId, Door_HandingKeyedAttributeIds[0], false);
                        Node.KeyedDoor = MapDoorHandingKeyedIdToDoorHandingKeyed(configurationType, "", attributeValue, rightValue);
                    }
                    else if (mechanismId == Door_HandingDoubledKeyedRightId)
                    {
                        //old value
                        string leftValue = Node.GetObjectProperty<string>(Door_HandingDoubledKeyedLeftId, Door_HandingKeyedAttributeIds[0], false);
                        Node.KeyedDoor = MapDoorHandingKeyedIdToDoorHandingKeyed(configurationType, "", leftValue, attributeValue);
                    }
                }
            }
        }

        /// <summary>
        /// Fills the right-leaf labels with the forced counterpart of the left leaf's stored value.
        /// Double openings read the input at DoubleLeftAttributeIndex, and any other opening reads
        /// DoubleEgressLeftAttributeIndex.
        /// </summary>
        void ForceRightHanding(string value)
        {
            string value1 = "";
            if (Attributes.Length > DoubleLeftAttributeIndex)
            {
                int index = Node.Opening == BaseDoorController.DoorOpening.Double ? DoubleLeftAttributeIndex : DoubleEgressLeftAttributeIndex;
                var attributeInput = Attributes[index];
                var key = attributeInput.MyKey;
                var defaultValue = EstimateData.GetOpeningAttributeDefaultId(key);
                value1 = Node.GetObjectProperty<string>(key, defaultValue, false);
            }

            string forcedValue = "";
            forcedValue = EstimateData.GetOpeningForcedOption(value1);

            if (DoubleRight != null)
            {
                DoubleRight.text = forcedValue;
            }
            if (DoubleEgressRight != null)
            {
                DoubleEgressRight.text = forcedValue;
            }
        }


        /// <summary>
        /// Resets each AttributeInput from startIndex on and writes its reset value to Node under
        /// the input's key. With no Node, the inputs still reset but nothing is stored.
        /// </summary>
        public void ResetAttributes(int startIndex = 0)
        {
            for (int i = startIndex; i < this.Attributes.Length; ++i)
            {
                var input = this.Attributes[i];
                var value = input.OnReset();
                if (Node != null)
                {
                    Node.SetObjectProperty<string>(input.MyKey, value);
                    // Input 0 holds the configuration, so its reset value also sets Opening. It
                    // shows Single when the value equals Door_ConfigurationAttributeIds[0], and
                    // Double otherwise.
                    if (i == 0)
                    {
                        var mechanism = value;
                        Node.Opening = MapDoorConfigurationIdToDoorOpening(mechanism);
                        if (Single != null)
                        {

                            Single.SetActive(mechanism == Door_ConfigurationAttributeIds[0]);
                        }
                        if (Double != null)
                        {
                            Double.SetActive(mechanism != Door_ConfigurationAttributeIds[0]);
                        }
                    }
                }
            }
        }
    }
}
