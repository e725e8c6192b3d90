/*
 * Holds a static WriteLine method that takes a debug string.
 */
namespace ContentsManagementApp.Common
{
    public class DebugConsoleOut
    {
        public static void WriteLine(string str)
        {
        }
    }
}
