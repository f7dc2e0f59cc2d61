/*
 * Unity component holding an inspector-assigned PopupManager asset reference, with empty Awake and
 * Start hooks and a static ExternalSendEvent entry point.
 */
using UnityEngine;

namespace FendaTo.Framework
{
    public class UIConnector : MonoBehaviour
    {
        [SerializeField]
        public PopupManager PopupDB;
        
        void Awake()
        {        
        }

        void Start()
        {        
        }

        public static void ExternalSendEvent(string eventMessage, MyMonoBehaviour behavior = null)
        {
        }
    }
}
