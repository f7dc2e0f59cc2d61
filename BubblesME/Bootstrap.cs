/*
 * Startup component that runs before the main scenes load. Start turns off UI interaction, picks
 * the phone or tablet orientation locks, stores them in BubblesAppManager's static NavLock and
 * MELock, and applies the navigation lock. Update then polls every frame until BasicContext
 * reports initialized data, and then loads the tablet or phone scene.
 */
using Bubbles;
using Bubbles.Helpers;
using Doozy.Runtime.UIManager;
using DraraVel.Context;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Bootstrap : MonoBehaviour
{
    public string PBubbleScene;
    public string TBubbleScene;

    [Header("Phone Orientation Lock")]
    public OrientationLock PhoneNavigationLock;
    public OrientationLock PhoneMELock;

    [Header("Tablet Orientation Lock")]
    public OrientationLock TabletNavigationLock;
    public OrientationLock TabletMELock;

    private void Start()
    {
        UIManager.UISettings.DisableUIInteractions();
        ScreenHelper.SetScreenResolution(4, 3);
        bool IsDeviceTablet = DeviceHelper.IsDeviceTablet();
        // Assign our orientation locks based on IsDeviceTablet
        BubblesAppManager.NavLock = IsDeviceTablet ? TabletNavigationLock : PhoneNavigationLock;
        BubblesAppManager.MELock = IsDeviceTablet ? TabletMELock : PhoneMELock;
        if (IsDeviceTablet)
        {
            Debug.LogWarning("Device orientation type: Tablet");
        }
        else
        {
            Debug.LogWarning("Device orientation type: Phone");
        }
        // This must come after the assignments above, because it reads the NavLock value that was
        // just stored.
        ScreenHelper.InitializeOrientation(BubblesAppManager.NavLock);
    }

    void Update()
    {
        // If we have initialized data
        if (BasicContext.Initialized)
        {
            // The device test runs again here instead of reusing the value from Start, so the
            // scene picked follows the same tablet check as the locks.
            SceneManager.LoadScene(DeviceHelper.IsDeviceTablet() ? TBubbleScene : PBubbleScene);
        }
    }
}
