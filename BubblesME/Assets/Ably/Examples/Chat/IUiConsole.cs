/*
 * Internal contract for something that both logs and displays a message string.
 */
namespace Assets.Ably.Examples.Chat
{
    internal interface IUiConsole
    {
        void LogAndDisplay(string message);
    }
}
