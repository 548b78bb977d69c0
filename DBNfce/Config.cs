/*
 * Shared static slot for the loaded settings, filled by DBConnection on first connect.
 */
using ConfigUninfe;

namespace DBNfce
{
    static class Config
    {
        public static ConfigManager.Config config { get; set; }
    }
}
