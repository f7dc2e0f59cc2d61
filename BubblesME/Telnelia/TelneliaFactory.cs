/*
 * Listens for "TelneliaFactoryCreateInfoMarker" and instantiates the matching prefab under
 * InfoParent at the sender's position. Lock/unlock markers are also named, initialised and
 * announced over the network.
 */
using UnityEngine;
using DraraVel.Eventing;
using RestIntegration;

namespace Telnelia
{
    public class TelneliaFactory : MyMonoBehaviour
    {
        [SerializeField] private Transform InfoParent;
        [SerializeField] private GameObject[] InfoPrefabs;

        private bool ShowInfos;

        private void Start()
        {
            ShowInfos = false;

            ODD.AddMessageListener(TelneliaFactoryCreateInfoMarker, "TelneliaFactoryCreateInfoMarker", "", "");
        }

        private void TelneliaFactoryCreateInfoMarker(string filter, object[] p)
        {
            eInfoTypes info = ODD.ParseParam<eInfoTypes>(p, 0);
            Transform snapTransform = ODD.ParseParam<Transform>(p, 1);
            NodeSync nodeSync = ODD.ParseParam<NodeSync>(p, 2);
            // InfoPrefabs is indexed by the enum's integer value, so its order must match
            // eInfoTypes.
            var newInfo = Instantiate(InfoPrefabs[(int)info], InfoParent);
            // The position is copied only once. A DoorLockUnlock then keeps following
            // snapTransform itself.
            newInfo.transform.position = snapTransform.position;

            switch (info)
            {
                case eInfoTypes.InfoMarkerLockUnlock:
                    // Example: node "Door_01" gives "Door_01 - InfoMarkerLockUnlock". Other types
                    // get no name, no Init and no message.
                    newInfo.name = nodeSync.name + " - " + info;
                    newInfo.GetComponent<DoorLockUnlock>().Init(snapTransform, nodeSync.Node.UuId, info);

                    ODD.SendInitNetworkMessage("InfoMarkerSetDoorLockUnlock", nodeSync.Node.UuId, "", newInfo);
                    break;
            }
        }
    }
}
