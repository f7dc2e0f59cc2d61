/*
 * Holds eGlobalButtonType, naming five global buttons from NEW_PROJECT to MESSAGE_CENTER.
 */
namespace Bubbles
{
    public static class Enums
    {
        public enum eGlobalButtonType
        {
            NEW_PROJECT,
            NEW_FOLDER,
            NEW_FLOOR,
            ACCOUNT_SETTINGS,
            MESSAGE_CENTER
        }
    }
}
