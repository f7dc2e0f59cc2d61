/*
 * Holds fixed taxonomy ids for node properties and door settings, and maps door attribute ids onto
 * the enums of BaseDoorController. Three mappers look an id up in one of the id arrays and cast
 * the matching position to an enum, so each array's order must line up with its enum's values. The
 * fourth works out which side of a door is keyed from the door configuration and one or two keyed
 * attribute ids. An id that matches nothing yields the default set at the top of each method.
 */
using UnityEngine;

namespace Taxonomy
{
    public class TaxonomyHelper : MonoBehaviour
    {
        public static string Properties_DefaultType = "6d921c83-fd45-4b4a-8bc2-6bc00b42bb6a";
        public static string Properties_NodeName = "1b48796b-10bf-4464-beee-39a66c2d9e2e";

        public static string Door_OpeningTabId = "165b1e66-cec2-4415-80b5-3d0f3e3be87d";

        //Door Configuration
        public static string Door_ConfigurationId_NoneMechanisms = "04d0fb6c-9313-497e-a57d-24a4e36f4d69";
        public static string Door_ConfigurationId_HingedMechanisms = "df046192-c285-441b-a039-da57531fb739";
        public static string Door_ConfigurationId_AllOtherMechanisms = "a10cbebe-7b29-441d-9ba5-644667e0ae92";
        /// <summary>
        /// Positions are cast to DoorOpening, and entry 0 is the configuration that the keyed
        /// mapper handles as a door with a single keyed attribute.
        /// </summary>
        public static string[] Door_ConfigurationAttributeIds = new string[] { "707361c3-c5fd-4a71-b7d3-60edf456d2a8", "9d86933c-ddfa-40e0-a950-55deae0dd318", "2974769e-7b2b-403e-89ec-ccbb2a9af4a9" };

        //Door Handing
        public static string Door_HandingId = "ea52b538-660d-4b4b-b60d-fd71df69e979";
        public static string Door_HandingMechanismSlidingBarDoorId = "c8b04e97-005b-4b55-9970-3bb4d8734a35";
        public static string Door_HandingMechanismFoldingId = "98f2fda2-0814-4557-8003-7ba9a9bfdcae";
        public static string Door_HandingMechanismId = "3c75ce17-5037-4be5-82a4-1cd5c07e4d39";
        /// <summary>
        /// Entry 0 is the same string as Door_ConfigurationId_NoneMechanisms, and entry 5 the same
        /// as Door_Mechanism_SlidingBypassId; positions are cast to OpeningMechanisms.
        /// </summary>
        public static string[] Door_HandingMechanismIds = new string[] { "04d0fb6c-9313-497e-a57d-24a4e36f4d69", "fc6ead26-53d4-4bbf-a362-20fcc525b89d", "f4fe095c-5add-41f0-9b59-afb6204f610e", "4b7fa31b-1d41-4223-9096-5f511f0b5ccb", "dce5f5bb-addf-4822-a031-47496740a864", "7991c23f-220f-4118-a294-787c1e398ca6", "2f3fc774-7308-4f8a-8277-f50ddfbbc30e", "91634b5e-d27c-4124-aabd-297882017ceb" };
        /// <summary>
        /// Positions are cast to DoorHanding; the two arrays below reuse these same strings, the
        /// egress one in a different order.
        /// </summary>
        public static string[] Door_HandingAttributeIds = new string[] { "ec0625be-2829-4c6d-94ea-300edbd5399c","db49ad47-3177-4963-93b3-daeb735c25f1", "7bce4354-4f2c-43c0-a083-37a5e624708c", "68a2db53-1a2e-4714-8a71-71d9ef1b1a24" };
        public static string[] Door_HandingDoubleAttributeIds = new string[]{ "ec0625be-2829-4c6d-94ea-300edbd5399c", "db49ad47-3177-4963-93b3-daeb735c25f1" };
        public static string[] Door_HandingDougleEgressAttributeIds = new string[] { "db49ad47-3177-4963-93b3-daeb735c25f1", "68a2db53-1a2e-4714-8a71-71d9ef1b1a24", "ec0625be-2829-4c6d-94ea-300edbd5399c", "7bce4354-4f2c-43c0-a083-37a5e624708c" };

        public static string Door_HandingSingleKeyedId = "712f832d-4a4c-4046-9445-6a4a96f91786";
        public static string Door_HandingSingleKeyed2Id = "704ace7f-f413-46a7-b07f-3af59a91aa62";
        public static string Door_HandingDoubledKeyedLeftId = "62bd7a27-1036-4a41-91e6-0a2b651ec1c5";
        public static string Door_HandingDoubledKeyedRightId = "65559a1a-a9c7-424d-b2d4-0ce900da5413";
        /// <summary>
        /// In the keyed mapper, entry 0 marks a side as keyed and entry 1 as not keyed, going by
        /// which KeyedSide each combination yields.
        /// </summary>
        public static string[] Door_HandingKeyedAttributeIds = new string[] { "71cf16d7-0a23-4b02-9db1-d0ff3794836a", "f4de1f16-196d-41ce-8ff6-043e8713cf3f" };

        public static string Door_Mechanism_SlidingBypassId = "7991c23f-220f-4118-a294-787c1e398ca6";
        

        public static BaseDoorController.DoorOpening MapDoorConfigurationIdToDoorOpening(string attributeId)
        {
            // Returned when no id matches, including for null or an empty string.
            BaseDoorController.DoorOpening opening = BaseDoorController.DoorOpening.Single;

            // Scanning starts at the integer value of Single and has no break; with the three
            // distinct ids, at most one position matches.
            for (var index = (int)BaseDoorController.DoorOpening.Single; index < TaxonomyHelper.Door_ConfigurationAttributeIds.Length; index++)
            {
                if (attributeId == TaxonomyHelper.Door_ConfigurationAttributeIds[index])
                {
                    // The array index becomes the enum value directly, so a match at position 2
                    // yields the DoorOpening whose value is 2.
                    opening = (BaseDoorController.DoorOpening)index;
                }
            }

            return opening;
        }

        public static BaseDoorController.OpeningMechanisms MapDoorMechanismIdToOpeningMechanism(string mechansimId)
        {
            BaseDoorController.OpeningMechanisms mechanism = BaseDoorController.OpeningMechanisms.None;

            // Unlike the other two lookups, this one stops at the first match.
            for (var index = (int)BaseDoorController.OpeningMechanisms.None; index < TaxonomyHelper.Door_HandingMechanismIds.Length; index++)
            {
                if (mechansimId == TaxonomyHelper.Door_HandingMechanismIds[index])
                {
                    mechanism = (BaseDoorController.OpeningMechanisms)index;
                    break;
                }
            }

            return mechanism;
        }

        public static BaseDoorController.DoorHanding MapDoorHandingIdToDoorHanding(string attributeId)
        {
            BaseDoorController.DoorHanding handing = BaseDoorController.DoorHanding.LH;

            // A match at index 3 yields the DoorHanding member with value 3, and LH is returned
            // for unknown ids.
            for (var index = (int)BaseDoorController.DoorHanding.LH; index < TaxonomyHelper.Door_HandingAttributeIds.Length; index++)
            {
                if (attributeId == TaxonomyHelper.Door_HandingAttributeIds[index])
                {
                    handing = (BaseDoorController.DoorHanding)index;
                }
            }

            return handing;
        }

        public static BaseDoorController.KeyedSide MapDoorHandingKeyedIdToDoorHandingKeyed(string configuration, string attributeSinglId, string attributeLeftId, string attributeRightId)
        {
            // Left is what comes back for an empty configuration, for a single-keyed door with no
            // attribute, and for any left/right pair not listed below.
            BaseDoorController.KeyedSide keyed = BaseDoorController.KeyedSide.Left;
            if (!string.IsNullOrEmpty(configuration))
            {
                // Configuration entry 0 is decided from the single attribute alone: the first
                // keyed id gives Left, and any other non-empty id gives None.
                if (configuration == TaxonomyHelper.Door_ConfigurationAttributeIds[0])
                {
                    if (!string.IsNullOrEmpty(attributeSinglId))
                    {
                        keyed = (attributeSinglId == TaxonomyHelper.Door_HandingKeyedAttributeIds[0]) ? BaseDoorController.KeyedSide.Left : BaseDoorController.KeyedSide.None;
                    }
                }
                else
                {
                    // Other configurations combine both leaves. First/first gives Both,
                    // first/second gives Left, second/first gives Right and second/second gives
                    // None. A null or unknown id on either side keeps Left.
                    if (attributeLeftId == TaxonomyHelper.Door_HandingKeyedAttributeIds[0] && attributeRightId == TaxonomyHelper.Door_HandingKeyedAttributeIds[0])
                    {
                        keyed = BaseDoorController.KeyedSide.Both;
                    }
                    else if (attributeLeftId == TaxonomyHelper.Door_HandingKeyedAttributeIds[0] && attributeRightId == TaxonomyHelper.Door_HandingKeyedAttributeIds[1])
                    {
                        keyed = BaseDoorController.KeyedSide.Left;
                    }
                    else if (attributeLeftId == TaxonomyHelper.Door_HandingKeyedAttributeIds[1] && attributeRightId == TaxonomyHelper.Door_HandingKeyedAttributeIds[0])
                    {
                        keyed = BaseDoorController.KeyedSide.Right;
                    }
                    else if (attributeLeftId == TaxonomyHelper.Door_HandingKeyedAttributeIds[1] && attributeRightId == TaxonomyHelper.Door_HandingKeyedAttributeIds[1])
                    {
                        keyed = BaseDoorController.KeyedSide.None;
                    }

                    return keyed;
                }
            }
            return keyed;
        }
    }

}
