/*
 * User choices for theme and language, which SettingsManager stores as XML.
 */
namespace DriverDock.Core
{
    public class AppSettings
    {
        public string Theme { get; set; } = "Light";
        public string Language { get; set; } = "en";
    }
}
