using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Microsoft.Win32;

namespace Launcher.Controls
{
    /// <summary>
    /// Interaction logic for DependencyState.xaml
    /// </summary>
    public partial class DependencyState : UserControl
    {
        private string regPath;
        private string regAlternatePath;
        private string regKey;
        private string installer;
        private object requiredValue;
        
        public DependencyState()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Initializes the dependency state.
        /// </summary>
        /// <param name="name">The name of the dependency.</param>
        /// <param name="registryPath">The registry path to the key</param>
        /// <param name="altPath">An alternate registry path to the key</param>
        /// <param name="registryKey">The registry key to check</param>
        /// <param name="requiredVal">The key value required for the program to be considering installed.</param>
        /// <param name="installPath">The path to the installer.</param>
        public void Init(string name, string registryPath, string altPath, string registryKey, object requiredVal, string installPath)
        {
            dependencyName.Content = name;
            regPath = registryPath;
            regAlternatePath = altPath;
            regKey = registryKey;
            requiredValue = requiredVal;
            installer = installPath;
            // All fields must be set before this call, because the check reads them.
            RefreshInstalled();
        }

        /// <summary>
        /// Converts a Microsoft DWORD version number into a Version class instance.
        /// </summary>
        /// <param name="input">The DWORD version as a string</param>
        /// <returns>Version class instance created from the DWORD version</returns>
        public static Version RegDwordIntegerVersionParse(string input)
        {
            string major = string.Empty;
            string minor = string.Empty;
            string revision = string.Empty;
            int mInt = -1;
            int minInt = -1;
            int rInt = -1;
            try
            {
                // The DWORD is read as hex, the first two byte pairs have their digits swapped,
                // and the rest is the revision. For example, 1193046 is 0x123456, giving major
                // "21" = 33, minor "43" = 67 and revision 0x56 = 86, so the result is 33.67.86.
                int leInt = int.Parse(input);
                string leHex = leInt.ToString("X");
                // Fewer than five hex digits, such as a stored 0, leave no room for a revision and
                // give version 0.0.
                if (!(string.IsNullOrEmpty(leHex)) && leHex.Length >= 5)
                {
                    major = leHex.Substring(0, 2);
                    minor = leHex.Substring(2, 2);
                    revision = leHex.Substring(4, leHex.Length - 4);
                    major = major.Substring(1, 1) + major.Substring(0, 1);
                    minor = minor.Substring(1, 1) + minor.Substring(0, 1);
                    mInt = int.Parse(major, System.Globalization.NumberStyles.HexNumber);
                    minInt = int.Parse(minor, System.Globalization.NumberStyles.HexNumber);
                    rInt = int.Parse(revision, System.Globalization.NumberStyles.HexNumber);
                    return new Version(mInt, minInt, rInt);
                }
                else
                {
                    return new Version();
                }
            }
            catch(Exception)
            {
                return new Version();
            }
        }

        /// <summary>
        /// Validates the registry key value is what was expected
        /// </summary>
        /// <param name="keyvalue">The registry key value to check</param>
        /// <returns>True if key found and correct, false if incorrect or non-existant</returns>
        private bool ValidateKey(object keyvalue)
        {
            if(keyvalue == null)
            {
                return false;
            }
            if (requiredValue is Version)
            {
                Version found = new Version();
                if (keyvalue is string)
                {
                    found = new Version((string)keyvalue);
                }
                else if (keyvalue is Int32)
                {
                    found = RegDwordIntegerVersionParse(keyvalue.ToString());
                }
                // Any version equal to or newer than the required one counts as installed.
                if (found.CompareTo((Version)requiredValue) >= 0)
                {
                    return true;
                }
            }
            else if (requiredValue is Int32)
            {
                if ((Int32)requiredValue == (Int32)keyvalue)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks the installed state of a dependency
        /// </summary>
        private void RefreshInstalled()
        {
            // The default 0 is returned when the key exists but lacks the value; null means the
            // key path itself is absent, so only then is the alternate path tried.
            object key = Registry.GetValue(regPath, regKey, 0);
            // An empty alternate path skips the second lookup.
            if(key == null && regAlternatePath.Length > 0)
            {
                key = Registry.GetValue(regAlternatePath, regKey, 0);
            }
            // The button and the check share one column, so exactly one of them is shown.
            if (ValidateKey(key))
            {
                installButton.Visibility = Visibility.Collapsed;
                installedCheck.Visibility = Visibility.Visible;
            }
            else
            {
                installButton.Visibility = Visibility.Visible;
                installedCheck.Visibility = Visibility.Collapsed;
            }
        }

        private void installButton_Click(object sender, RoutedEventArgs e)
        {
            // Run the installation
            Process installerProcess = new Process();
            installerProcess.StartInfo.FileName = installer;
            installerProcess.Start();
            // This blocks the UI thread until the installer exits, so the following check sees the
            // result of the install.
            installerProcess.WaitForExit();
            installerProcess.Dispose();

            // Re-check the path to see if it was installed
            RefreshInstalled();
        }
    }
}
