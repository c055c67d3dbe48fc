/*
 * Checks that launcher settings survive a round trip through Newtonsoft.Json by filling the flag
 * list, the option map and the extra arguments, writing them to a temporary file, reading them
 * back and comparing each field.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Xunit;

namespace Launcher.Tests
{
    public class LauncherSaveSettingsTests
    {
        [Fact]
        public void SavedChoicesReadBackUnchanged()
        {
            var settings = new LauncherSaveSettings();
            settings.Params.Add("Fullscreen");
            settings.OptionsParams.Add("Quality", "High");
            settings.ExtraParams = "-level 2";

            // Written and read back as MainWindow.SaveSettings and LoadSettings do.
            var serializer = new JsonSerializer();
            string path = Path.GetTempFileName();
            try
            {
                // The writer is disposed before the reader opens the file, so the JSON is flushed
                // to disk first.
                using (var file = new StreamWriter(File.OpenWrite(path)))
                    serializer.Serialize(file, settings);
                LauncherSaveSettings loaded;
                using (var file = new StreamReader(File.OpenRead(path)))
                    loaded = (LauncherSaveSettings)serializer.Deserialize(file, typeof(LauncherSaveSettings));

                Assert.Equal(new List<string> { "Fullscreen" }, loaded.Params);
                Assert.Equal("High", loaded.OptionsParams["Quality"]);
                Assert.Equal("-level 2", loaded.ExtraParams);
            }
            finally
            {
                // Runs in finally, so the temporary file is removed even when an assertion fails.
                File.Delete(path);
            }
        }
    }
}
