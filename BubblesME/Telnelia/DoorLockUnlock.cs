/*
 * A lock/unlock marker that follows a door. Start listens for the global "TelneliaInfoShow"
 * message. Init, called by TelneliaFactory after instancing, stores the door and id and adds the
 * per-id listeners for clicks, snapping, wall placement and deletion. "TelneliaInfoShow" changes
 * visibility only once a snapped message has marked the marker snapped.
 */
using UnityEngine;
using DraraVel.Eventing;

namespace Telnelia
{
    public class DoorLockUnlock : MyMonoBehaviour
    {
        [SerializeField] private GameObject Info;
        [SerializeField] private GameObject Lock;
        [SerializeField] private GameObject Unlock;

        /// <summary>
        /// Set by Init. Until then, Update leaves the position alone.
        /// </summary>
        private Transform ParentDoor;
        private bool IsSnapped;
        private string Id;
        /// <summary>
        /// Fetched in Init. The show handlers below use it, so they depend on Init having run.
        /// </summary>
        private Collider Collider;

        private void Start()
        {
            ODD.AddMessageListener(TelneliaInfoShow, "TelneliaInfoShow", "", "");
        }

        public void Init(Transform parent, string id, eInfoTypes type)
        {
            ParentDoor = parent;
            Id = id;
            // Clicks are matched by "<id> - <type>", for example "abc - InfoMarkerLockUnlock".
            string eventFilter = string.Format("{0} - {1}", id, type.ToString());

            Collider = GetComponent<Collider>();

            ODD.AddMessageListener(OnClick, "SELECT_OBJECT_UP", eventFilter, "");
            ODD.AddMessageListener(TelneliaDoorLockOrUnlockSetSnapped, "TelneliaDoorLockOrUnlockSetSnapped", id, "");
            ODD.AddMessageListener(TelneliaDoorLockOrUnlockWallPlacementShow, "TelneliaDoorLockOrUnlockWallPlacementShow", id, "");
            ODD.AddMessageListener(TelneliaDoorLockUnlockDelete, "TelneliaDoorLockUnlockDelete", id, "");
        }

        private void Update()
        {
            if (ParentDoor != null)
            {
                // Copies only the position each frame; rotation and scale are not followed.
                transform.position = ParentDoor.transform.position;
            }
        }

        private void OnClick(string filter, object[] p)
        {
            // The new state is the opposite of Lock's current one, and Unlock always gets the
            // reverse. After any click, exactly one of the two is active.
            bool isLockActive = !Lock.activeInHierarchy;

            Lock.SetActive(isLockActive);
            Unlock.SetActive(!isLockActive);
        }

        private void TelneliaDoorLockOrUnlockSetSnapped(string filter, object[] p)
        {
            IsSnapped = ODD.ParseParam<bool>(p, 0);
        }

        private void TelneliaInfoShow(string filter, object[] p)
        {
            if (IsSnapped)
            {
                bool isShow = ODD.ParseParam<bool>(p, 0);
                Info.SetActive(isShow);
                // The collider is switched together with the info object, so it is off whenever
                // the info is hidden.
                Collider.enabled = isShow;
            }
        }

        /// <summary>
        /// Unlike TelneliaInfoShow, this applies whether or not the marker is snapped.
        /// </summary>
        private void TelneliaDoorLockOrUnlockWallPlacementShow(string filter, object[] p)
        {
            bool isChange = ODD.ParseParam<bool>(p, 0);
            Info.SetActive(isChange);
            Collider.enabled = isChange;
        }

        private void TelneliaDoorLockUnlockDelete(string filter, object[] p)
        {
            // Destroys the whole marker object, not just this component.
            Destroy(gameObject);
        }
    }
}
