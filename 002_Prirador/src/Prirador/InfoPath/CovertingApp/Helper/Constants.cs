/*
 * Holds the relative icon path used by the window and the tray icon.
 */
namespace Prirador.InfoPath.CovertingApp.Helper
{
    static class Constants
    {
        internal const string IconPath = "Icons/VS_logo.ico";
    }
}
