using UnityEngine;

namespace Extensions
{
    public class KeyboardHelper
    {
        public static int GetKeyboardHeight(bool includeInput)
        {
#if UNITY_IOS || UNITY_ANDROID
            if (TouchScreenKeyboard.isSupported)
            {
                int res = Mathf.RoundToInt(UnityEngine.TouchScreenKeyboard.area.height);                   
                return res < Display.main.systemHeight ? res : 0;
            }else 
            {
                return 0;
            }
#else
            return 0;
#endif
        }
        
        public static bool IsSupported()
        {
#if UNITY_IOS || UNITY_ANDROID
            return TouchScreenKeyboard.isSupported;
#else
            return false;
#endif
        }
        
        public static bool IsVisible()
        {
#if UNITY_IOS || UNITY_ANDROID
            return UnityEngine.TouchScreenKeyboard.visible;
#else
            return false;
#endif
           
        }
    }
}
