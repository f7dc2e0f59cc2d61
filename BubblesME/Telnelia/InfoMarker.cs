/*
 * On Start, asks TelneliaFactory to build a marker of InfoType here. The arguments are sent in the
 * order the factory parses them: type, transform, nearest parent NodeSync.
 */
using UnityEngine;
using DraraVel.Eventing;
using RestIntegration;

namespace Telnelia
{
    public class InfoMarker : MyMonoBehaviour
    {
        [SerializeField] private eInfoTypes InfoType;

        private void Start()
        {
            NodeSync nodeSync = GetComponentInParent<NodeSync>();
            ODD.SendMessage("TelneliaFactoryCreateInfoMarker", "", "", InfoType, gameObject.transform, nodeSync);
        }
    }
}
