/*
 * Lists the runtime packages the game needs, in a dialog. The constructor walks the static DEPS
 * table and skips any entry whose ShouldBeTested delegate returns false. Each remaining entry goes
 * to a DependencyState row in the gamedependencies panel, along with its registry paths, the value
 * name to read, the required value and a bundled installer path. The button only dismisses the
 * window.
 */
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Launcher.Controls
{
    public partial class ValidateDependenciesWindow : Window
    {
        /// <summary>
        /// One table row: where to look in the registry (a main path, an alternate path and a value
        /// name), plus the value to compare against, which in DEPS is either a boxed int or a
        /// Version.
        /// </summary>
        private struct DependencyInfo
        {
            public DependencyInfo( string name, string path, string alternatePath, string key, object requiredValue, string installPath, TestDelegate test )
            {
                Name = name;
                RegistryPath = path;
                RegistryAlternatePath = alternatePath;
                RegistryKey = key;
                InstallPath = installPath;
                ShouldBeTested = test;
                RequiredValue = requiredValue;
            }

            public string Name;
            public string RegistryPath;
            public string RegistryAlternatePath;
            public string RegistryKey;
            public object RequiredValue;
            public string InstallPath;
            public TestDelegate ShouldBeTested;
        }

        delegate bool TestDelegate();

        public ValidateDependenciesWindow()
        {
            InitializeComponent();

            foreach ( var dep in DEPS )
            {
                // A null test means the dependency is listed on every system.
                if ( dep.ShouldBeTested == null || dep.ShouldBeTested() )
                {
                    DependencyState state = new DependencyState();
                    state.Init( dep.Name, dep.RegistryPath, dep.RegistryAlternatePath, dep.RegistryKey, dep.RequiredValue, dep.InstallPath );
                    gamedependencies.Children.Add( state );
                }
            }
        }

        /// <summary>
        /// These report the OS bitness, and their signature matches TestDelegate, so either can
        /// serve as a ShouldBeTested filter for an architecture-specific package.
        /// </summary>
        public static bool RequiresX86()
        {
            return ( !Environment.Is64BitOperatingSystem );
        }

        public static bool RequiresX64()
        {
            return ( Environment.Is64BitOperatingSystem );
        }

        private void Button_Click( object sender, RoutedEventArgs e )
        {
            Close();
        }

        /// <summary>
        /// Rows appear in this order. Install paths are relative strings, passed on unchanged.
        /// </summary>
        static readonly DependencyInfo[] DEPS =
        {
            new DependencyInfo( "Visual C++ 2010 Redistributable Package x86", 
                                    "HKEY_LOCAL_MACHINE\\SOFTWARE\\Classes\\Installer\\Products\\1D5E3C0FEDA1E123187686FED06E995A", "", "Version", 0x0A009D1B, 
                                    "_CommonRedist\\vcredist\\2010\\vcredist_x86.exe",
                                    null ),

            new DependencyInfo( "Visual C++ 2012 Redistributable Package x86", 
                                    "HKEY_LOCAL_MACHINE\\SOFTWARE\\Classes\\Installer\\Dependencies\\{33d1fd90-4274-48a1-9bc1-97e33d9c2d6f}", "", "Version", new Version( "11.0.61030.0" ), 
                                    "_CommonRedist\\vcredist\\2012\\vcredist_x86.exe",
                                    null ),

            new DependencyInfo( ".Net 4.0", 
                                    "HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Client", "HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full", "TargetVersion", new Version( "4.0.0" ), 
                                    "_CommonRedist\\DotNet\\4.0\\dotNetFx40_Full_x86_x64.exe",
                                    null )
        };
    }
}
