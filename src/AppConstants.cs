/*
 * Holds settable addresses: the web view's start page and a check-in endpoint template.
 */
namespace FendaRex.LanvaLio
{
    public static class AppConstants
    {
        public static string WebURL { get; set; } = "https://hub.sandbox.example";
        public static string CheckInURL { get; set; } = "https://api.sandbox.example/users/{0}/actions";
    }
}
