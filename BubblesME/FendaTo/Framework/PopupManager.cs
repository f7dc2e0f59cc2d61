/*
 * Scriptable-object popup database with a static popup stack. PopupViews lists each popup's phone
 * and tablet prefab, and the static Instance loads the "PopupData" asset from Resources and
 * indexes it by name. ShowPopup finds a view, instantiates the prefab for the device type once and
 * then reuses it, scales tablet canvases, shows the PopupBase and pushes it. HidePopup pops the
 * top popup or removes popups by name, then re-shows the new top. Per-popup parameters are kept
 * until read through GetPopupParameters, and AllowInputOverUI, set on each show and hide, decides
 * whether IsPopupVisible reports a blocking popup.
 */
using Bubbles;
using Bubbles.Helpers;
using Bubbles.UI.ME;
using DG.Tweening;
using Doozy.Runtime.UIManager.Containers;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FendaTo.Framework
{
    /// <summary>
    /// Inspector entry for one popup; InstantiatedGameObject holds the live instance after the
    /// first show, so later shows reuse it.
    /// </summary>
    [Serializable]
    public class PopupView
    {
        [SerializeField] public string ViewName;
        [SerializeField] public GameObject PhonePrefab;
        [SerializeField] public GameObject TabletPrefab;
        [SerializeField] public bool DestroyOnHide;
        [SerializeField] public GameObject InstantiatedGameObject;
    }

    [CreateAssetMenu(fileName = "PopupData", menuName = "FendaTo/PopupDatabase")]
    public class PopupManager : ScriptableObject
    {
        [SerializeField]
        private static Vector2 TabletScaleValues = new Vector2(2732f,2048f);

        [SerializeField]
        private static float WidthHeightMatch = 0.5f;

        public static bool AllowInputOverUI = false;
        public static bool NoMouseZoom = false;

        public static bool NoDelete = false;

        /// <summary>
        /// When true, showing a popup and the by-name hide both allow input over the UI.
        /// </summary>
        public static bool PropertiesEnabled = false;

        private static PopupManager LocalInstance = null;
        public static PopupManager Instance
        {
            get
            {
                if (LocalInstance == null)
                {
                    // The first read loads and caches the asset; the setter only takes effect
                    // while no instance exists.
                    LocalInstance = Resources.Load<PopupManager>("PopupData");
                    if (LocalInstance != null)
                    {
                        LocalInstance.CachePopupData();
                    }
                }

                return LocalInstance;
            }
            set
            {
                if (LocalInstance == null)
                {
                    LocalInstance = value;
                }
            }
        }

        [SerializeField]
        private static Stack<PopupBase> Popups = new Stack<PopupBase>();

        [SerializeField]
        public List<PopupView> PopupViews = new List<PopupView>();

        [SerializeField]
        public string Name;

        /// <summary>
        /// Name-to-view lookup, filled by CachePopupData and GetPopupView.
        /// </summary>
        private readonly Dictionary<string, PopupView> PopupCache = new Dictionary<string, PopupView>();

        public PopupView GetPopupView(string viewName)
        {
            PopupView popupView = null;
            // On a miss the whole list is scanned and the last entry with that name wins; a name
            // with no entry is not cached and yields null.
            if (!PopupCache.ContainsKey(viewName))
            {
                foreach (PopupView view in PopupViews)
                {
                    if (view.ViewName == viewName)
                    {
                        PopupCache[viewName] = view;
                        popupView = view;
                    }
                }
            }
            else
            {
                popupView = PopupCache[viewName];
            }

            return popupView;
        }

        public void SetPopupView(string viewName, PopupView view)
        {
            if (PopupCache.ContainsKey(viewName))
            {
                // Fields are copied into the existing cached object, so anything holding that
                // PopupView sees the change.
                PopupCache[viewName].DestroyOnHide = view.DestroyOnHide;
                PopupCache[viewName].ViewName = view.ViewName;
                PopupCache[viewName].PhonePrefab = view.PhonePrefab;
                PopupCache[viewName].TabletPrefab = view.TabletPrefab;
                PopupCache[viewName].InstantiatedGameObject = view.InstantiatedGameObject;
            }
            else
            {
                PopupCache[viewName] = view;
            }
        }

        public static PopupView GetPopup(string viewName)
        {
            return Instance?.GetPopupView(viewName);
        }

        public static void SetPopup(string viewName, PopupView popupView)
        {
            Instance?.SetPopupView(viewName, popupView);
        }

        private static readonly Dictionary<string, object[]> Parameters = new Dictionary<string, object[]>();
        /// <summary>
        /// By default the parameters are removed on read, so a second call for the same name
        /// returns null.
        /// </summary>
        public static object[] GetPopupParameters(string popupName, bool removeCollection = true)
        {
            object[] parameters = null;
            if (Parameters.ContainsKey(popupName))
            {
                parameters = Parameters[popupName];
                if (removeCollection)
                {
                    Parameters.Remove(popupName);
                }
            }

            return parameters;
        }

        public static PopupBase ShowPopup(string popupName, object[] p = null)
        {
            AllowInputOverUI = false;
            if (p != null && p.Length > 1)
            {
                // A second parameter equal to "AllowInput" lets input pass through this popup.
                AllowInputOverUI = p[1] as string == "AllowInput";
            }

            if (PropertiesEnabled)
            {
                AllowInputOverUI = true;
            }

            PopupView popupView = null;
            // "Login" is never looked up, so showing it returns null.
            if (popupName != "Login")
            {
                popupView = GetPopup(popupName);
            }

            if (popupView != null)
            {
                // The parameters are stored even when p is null, in which case GetPopupParameters
                // returns null for this name.
                Parameters[popupName] = p;
                Vector2 scalerValues = default;
                if (DeviceHelper.IsDeviceTablet())
                {
                    scalerValues = TabletScaleValues;
                }

                if (popupView.InstantiatedGameObject == null)
                {
                    if (DeviceHelper.IsDeviceTablet())
                    {
                        popupView.InstantiatedGameObject = UnityEngine.Object.Instantiate(popupView.TabletPrefab);
                    }
                    else
                    {
                        popupView.InstantiatedGameObject = UnityEngine.Object.Instantiate(popupView.PhonePrefab);
                    }
                }

                // A popup already on the stack is not shown or pushed again, but its component is
                // still returned. A prefab without a PopupBase returns null.
                if (popupView.InstantiatedGameObject.TryGetComponent(out PopupBase componentPopup) && !Popups.Contains(componentPopup))
                {
                    if (DeviceHelper.IsDeviceTablet())
                    {
                        SetCanvasScaler(componentPopup.Views, scalerValues.x, scalerValues.y, WidthHeightMatch);
                    }

                    UIPopup ctrl = popupView.InstantiatedGameObject.GetComponentInChildren<UIPopup>(true);
                    if (ctrl != null)
                    {
                        // The UIPopup's DestroyOnHide setting overrides the view's and is written
                        // back into it; without a UIPopup, the popup is destroyed on hide.
                        componentPopup.ShouldDestroyOnHide = popupView.DestroyOnHide = ctrl.DestroyOnHide;
                    }
                    else
                    {
                        componentPopup.ShouldDestroyOnHide = true;
                    }

                    componentPopup.Show(BubblesAppManager.CurrentOrientation, popupName);
                    Popups.Push(componentPopup);
                }

                SetPopup(popupName, popupView);
                return componentPopup;
            }
            
            return null;
        }

        /// <summary>
        /// Shows a caller-supplied view without looking it up, storing parameters or caching it,
        /// and takes DestroyOnHide from the view itself.
        /// </summary>
        public static PopupBase ShowPopup(string popupName, PopupView PView)
        {
            if (PView != null)
            {
                Vector2 scalerValues = default;
                if (DeviceHelper.IsDeviceTablet())
                {
                    scalerValues = TabletScaleValues;
                }

                if (PView.InstantiatedGameObject == null)
                {
                    if (DeviceHelper.IsDeviceTablet())
                    {
                        PView.InstantiatedGameObject = UnityEngine.Object.Instantiate(PView.TabletPrefab);
                    }
                    else
                    {
                        PView.InstantiatedGameObject = UnityEngine.Object.Instantiate(PView.PhonePrefab);
                    }
                }

                if (PView.InstantiatedGameObject.TryGetComponent(out PopupBase componentPopup) && !Popups.Contains(componentPopup))
                {
                    if (DeviceHelper.IsDeviceTablet())
                    {
                        SetCanvasScaler(componentPopup.Views, scalerValues.x, scalerValues.y, WidthHeightMatch);
                    }

                    componentPopup.ShouldDestroyOnHide = PView.DestroyOnHide;
                    componentPopup.Show(BubblesAppManager.CurrentOrientation, popupName);
                    Popups.Push(componentPopup);
                }

                return componentPopup;
            }

            return null;
        }

        public static void HidePopup(string PopupName, bool instant = false, bool forceDestroy = false)
        {
            AllowInputOverUI = false;
            // A null or empty name hides the top popup instead, and an empty name also clears
            // parameters stored under the empty key.
            if (string.IsNullOrEmpty(PopupName))
            {
                if (PopupName != null)
                {
                    Parameters.Remove(PopupName);
                }
                HidePopup(instant, forceDestroy);
            }
            else
            {
                Debug.Log("Popup Manager - Hide Popup");
                if (Popups != null && Popups.Count > 0)
                {
                    Debug.Log("Popup Manager - Hide Popup by Name [" + PopupName + "]");
                    // Every popup whose name passes ContainsCaseInsensitive against the given name
                    // is hidden and its parameters are dropped. The rest go to a temporary stack
                    // and are pushed back, which restores their order, and null entries are
                    // discarded. For example, a stack A, B, C where B matches leaves A, C.
                    Stack<PopupBase> tempStack = new Stack<PopupBase>();
                    while (Popups.Count > 0)
                    {
                        PopupBase popup = Popups.Pop();
                        if (popup != null)
                        {
                            if (!string.IsNullOrEmpty(popup.PopupName))
                            {
                                Debug.Log("Checking " + popup.PopupName + " against " + PopupName);
                            }
                            if (!string.IsNullOrEmpty(popup.PopupName) && popup.PopupName.ContainsCaseInsensitive(PopupName))
                            {
                                Parameters.Remove(popup.PopupName);
                                popup?.Hide(instant, forceDestroy);
                            }
                            else
                            {
                                tempStack.Push(popup);
                            }
                        }
                    }

                    while (tempStack.Count > 0)
                    {
                        Popups.Push(tempStack.Pop());
                    }

                    if (Popups.Count > 0)
                    {
                        // The remaining top popup is shown again; input passes over it only for
                        // the three listed names, or when properties are enabled.
                        PopupBase popup = Popups.Peek();
                        if (popup != null)
                        {
                            AllowInputOverUI = popup.PopupName == "TasksFilter" || popup.PopupName == "ProductMain" || popup.PopupName == "Properties";
                            if (PropertiesEnabled)
                            {
                                AllowInputOverUI = true;
                            }

                            popup?.Show(BubblesAppManager.CurrentOrientation, popup.PopupName, true);
                        }
                    }
                }
            }
        }

        public static bool IsPopupVisible()
        {
            // Returns false when the stack is empty, or when the current setting allows input over
            // the UI.
            return Popups?.Count > 0 && !AllowInputOverUI;
        }

        public static void SetPropertiesEnabled(bool enabled)
        {
            PropertiesEnabled = enabled;
        }

        //Walk through the stack and find out if any popup with this name is visible
        public static bool IsPopupVisible(string popupName)
        {
            bool isPopupVisible = false;

            // Names are matched exactly here, unlike the by-name hide.
            if (Popups.Count > 0)
            {
                foreach (var popup in Popups)
                {
                    if (popup.PopupName == popupName)
                    {
                        isPopupVisible = true;
                        break;
                    }
                }
            }

            return isPopupVisible;
        }

        public static bool GetNoMouseZoom()
        {
            return NoMouseZoom;
        }

        public static void HidePopup(bool instant = false, bool forceDestroy = false)
        {
            if (Popups != null && Popups.Count > 0)
            {
                PopupBase popup = Popups.Pop();
                if (popup != null)
                {
                    popup?.Hide(instant, forceDestroy);
                }

                if (Popups.Count > 0)
                {
                    popup = Popups.Peek();
                    if (popup != null)
                    {
                        // Here input passes only for "TasksFilter" and "Products", and
                        // PropertiesEnabled is not consulted.
                        AllowInputOverUI = popup.PopupName == "TasksFilter" || popup.PopupName == "Products";
                        popup?.Show(BubblesAppManager.CurrentOrientation, popup.PopupName, true);
                    }
                }
            }
        }

        public static void SetCanvasScaler(UIView[] views, float x, float y, float widthHeightMatch)
        {
            // Null entries are skipped, and a view lacking a CanvasScaler gets one added.
            for(int i = 0; i < views.Length; i++)
            {
                GameObject view = views[i]?.gameObject;
                if (view != null)
                {
                    if (!view.TryGetComponent(out CanvasScaler scaler))
                    {
                        scaler = view.AddComponent<CanvasScaler>();
                    }

                    // With ScaleWithScreenSize, a matchWidthOrHeight of 0.5 weighs width and
                    // height equally against the reference resolution.
                    scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
                    scaler.referenceResolution = new Vector2(x, y);
                    scaler.matchWidthOrHeight = widthHeightMatch;
                }
            }
        }

        public void CachePopupData()
        {
            // Here the first entry for a name wins, whereas a miss scan in GetPopupView keeps the
            // last.
            foreach (PopupView view in PopupViews)
            {
                if (!PopupCache.ContainsKey(view.ViewName))
                {
                    PopupCache[view.ViewName] = view;
                }
            }
        }
    }
}
