/*
 * Holds what MainWindow saves as JSON: checked flag names, option name-to-value choices, and extra
 * argument text, which starts empty.
 */
using System.Collections.Generic;

namespace Launcher
{
    public class LauncherSaveSettings
    {
        public LauncherSaveSettings()
        {
            ExtraParams = "";
        }

        public List<string> Params = new List<string>();
        public string ExtraParams { get; set; }
        public Dictionary<string, string> OptionsParams = new Dictionary<string, string>();
    }
}
