/*
 * Runs a game launcher window. At construction, FindSettings scans the working directory for a
 * .NET exe that defines Paris.ParamFlag. It fills m_flags with a check box per visible flag and a
 * drop-down per visible Paris.ParamOptions entry, restoring earlier choices from a per-game JSON
 * file. LaunchClick turns the extra text and the controls into a command line, starts the game and
 * closes. Every close raises Closing, which runs SaveSettings to write the controls back to the
 * file. When no game is found, exePath and settingsPath stay empty, so launching and saving both
 * do nothing.
 */
using Launcher.Controls;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Launcher
{
    using WpfControls = System.Windows.Controls;
    using Input = System.Windows.Input;

    public partial class MainWindow : Window
    {
        // relative path, under the user's personal folder, of the settings file: /<company>/<exe name>/LauncherSettings.json
        private const string SAVESYSTEM_PATH = "/{0}/{1}/{2}";

        /// <summary>
        /// Full path of the chosen game exe. It stays empty until FindSettings finds one, and
        /// LaunchClick returns early while it is empty.
        /// </summary>
        private string exePath = "";
        /// <summary>
        /// Empty means no game was found. SaveSettings and LoadSettings test its length, so nothing
        /// is read or written then.
        /// </summary>
        private string settingsPath = "";
        /// <summary>
        /// Null until LoadSettings runs. LoadSettings runs right after settingsPath is set, so
        /// SaveSettings can rely on this being non-null.
        /// </summary>
        private LauncherSaveSettings settings;
        private JsonSerializer mSerializer = new JsonSerializer();

        /// <summary>
        /// Constructor
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            Closing += MainWindow_Closing;
            KeyDown += MainWindow_KeyDown;
            // Must follow InitializeComponent, because FindSettings fills m_flags and
            // m_extraParams, the named XAML elements.
            FindSettings();
        }

        private void MainWindow_KeyDown( object sender, Input.KeyEventArgs e )
        {
            // Closing by Escape still raises Closing, so choices are saved.
            if ( e.Key == Input.Key.Escape )
                Close();
        }

        /// <summary>
        /// On closing, we save the settings
        /// </summary>
        private void MainWindow_Closing( object sender, CancelEventArgs e )
        {
            // Runs on every close, including right after LaunchClick starts the game, so the last
            // choices are kept.
            SaveSettings();
        }

        /// <summary>
        /// Saves the settings to a json file in the user's personal folder
        /// </summary>
        void SaveSettings()
        {
            // Skipped when no game was found. The old file is deleted before writing because
            // File.OpenWrite does not truncate: a shorter JSON would otherwise keep trailing bytes
            // of the previous file.
            if ( settingsPath.Length > 0 )
            {
                settings.ExtraParams = m_extraParams.Text;
                // The lists are rebuilt from the controls rather than merged, so a flag that is
                // now unchecked drops out of the file.
                settings.Params.Clear();
                settings.OptionsParams.Clear();

                foreach( var flag in m_flags.Children )
                {
                    if ( flag is WpfControls.CheckBox )
                    {
                        var cb = (WpfControls.CheckBox)flag;
                        // An indeterminate check box (null) is treated as unchecked.
                        if ( cb.IsChecked != null )
                        {
                            // The stored string is the enum name in its original case, which
                            // FindSettings later matches with Params.Contains.
                            if ( cb.IsChecked.Value )
                                settings.Params.Add( cb.Content.ToString() );
                        }
                    }
                    else if ( flag is ParamOptionsControl )
                    {
                        var ctrl = (ParamOptionsControl)flag;
                        // Keyed by the option's enum name, the same key FindSettings looks up when
                        // restoring the drop-down.
                        settings.OptionsParams.Add( ctrl.OptionName, ctrl.Value );
                    }
                }

                // Make sure that we have a settings folder
                if ( !Directory.Exists( Path.GetDirectoryName( settingsPath ) ) )
                    Directory.CreateDirectory( Path.GetDirectoryName( settingsPath ) );

                // Delete previous settings
                if ( File.Exists( settingsPath ) )
                    File.Delete( settingsPath );

                // Save settings to file
                using ( var file = new StreamWriter( File.OpenWrite( settingsPath ) ) )
                    mSerializer.Serialize( file, settings );
            }
        }

        /// <summary>
        /// Loads settings from a file
        /// </summary>
        void LoadSettings()
        {
            if ( settingsPath.Length > 0 && File.Exists( settingsPath ) )
            {
                using ( var file = new StreamReader( File.OpenRead( settingsPath ) ) )
                    settings = (LauncherSaveSettings)mSerializer.Deserialize( file, typeof( LauncherSaveSettings ) );
            }
            // If the file is missing, or deserializing yields null, this falls back to default
            // settings with empty lists and empty ExtraParams.
            if ( settings == null )
                settings = new LauncherSaveSettings();
        }


        /// <summary>
        /// Finds the settings associated to a game, eg. Paris.ParamFlag
        /// </summary>
        void FindSettings()
        {
            // Scans the working directory, not the launcher's own folder, for a .NET exe declaring
            // Paris.ParamFlag. A non-.NET exe can't be loaded and is skipped.
            var assembly = Assembly.GetExecutingAssembly();
            var dir = new DirectoryInfo( Environment.CurrentDirectory );
            foreach( var exe in dir.GetFiles( "*.exe" ) )
            {
                // The launcher's own exe is skipped by comparing full paths with its assembly
                // location.
                if ( exe.FullName != assembly.Location )
                {
                    Assembly asm;
                    try
                    {
                        asm = Assembly.LoadFrom( exe.FullName );
                    }
                    catch ( BadImageFormatException )
                    {
                        continue;
                    }

                    // The type is looked up by full name. An exe without it is passed over and the
                    // scan continues.
                    var ParamFlag = asm.GetType( "Paris.ParamFlag" );
                    if ( ParamFlag != null )
                    {
                        var ParamOptions = asm.GetType( "Paris.ParamOptions" );
                        var ParamOptionsAttribute = asm.GetType( "Paris.ParamOptionsAttribute" );

                        exePath = exe.FullName;
                        string exeName = Path.GetFileNameWithoutExtension( exe.FullName );

                        // determine settings path
                        settingsPath = Environment.GetFolderPath( Environment.SpecialFolder.Personal ) + string.Format( SAVESYSTEM_PATH, "Example Studio", exeName, "LauncherSettings.json" );
                        // Settings must be loaded before any control is built, because each check
                        // box and drop-down takes its initial state from them.
                        LoadSettings();
                        m_extraParams.Text = settings.ExtraParams;

                        // get the pretty name
                        Title = string.Format( "Launcher({0})", exeName );

                        // fill in with flags
                        foreach ( var f in Enum.GetValues( ParamFlag ) )
                        {
                            // Each enum value's field is fetched by name to read its attributes. A
                            // field marked Browsable(false) gets no check box, and one without the
                            // attribute is shown.
                            FieldInfo info = ParamFlag.GetField( f.ToString() );
                            System.ComponentModel.BrowsableAttribute[] attributes = (System.ComponentModel.BrowsableAttribute[])info.GetCustomAttributes( typeof( System.ComponentModel.BrowsableAttribute ), false );
                            if ( attributes.Length == 0 || attributes[ 0 ].Browsable )
                            {
                                string description = "";

                                var descAttribs = (System.ComponentModel.DescriptionAttribute[])info.GetCustomAttributes( typeof( System.ComponentModel.DescriptionAttribute ), false );
                                if ( descAttribs.Length > 0 )
                                {
                                    description = descAttribs[ 0 ].Description;
                                }
                                // Example: a field NoIntro described as Skip intro gets the
                                // tooltip Skip intro (-nointro). Without a description, the
                                // tooltip is just (-nointro) with a leading space.
                                description += string.Format( " (-{0})", f.ToString().ToLower() );

                                var cb = new WpfControls.CheckBox();
                                cb.Content = f.ToString();
                                cb.ToolTip = description;
                                cb.IsChecked = settings.Params.Contains( f.ToString() );
                                m_flags.Children.Add( cb );
                            }
                        }

                        // Without the attribute type, no option has a usable attribute.
                        if ( ParamOptions != null && ParamOptionsAttribute != null )
                        {
                            foreach ( var f in Enum.GetValues( ParamOptions ) )
                            {
                                FieldInfo info = ParamOptions.GetField( f.ToString() );
                                System.ComponentModel.BrowsableAttribute[] attributes = (System.ComponentModel.BrowsableAttribute[])info.GetCustomAttributes( typeof( System.ComponentModel.BrowsableAttribute ), false );
                                if ( attributes.Length == 0 || attributes[ 0 ].Browsable )
                                {
                                    string description = "";

                                    var descAttribs = (System.ComponentModel.DescriptionAttribute[])info.GetCustomAttributes( typeof( System.ComponentModel.DescriptionAttribute ), false );
                                    if ( descAttribs.Length > 0 )
                                    {
                                        description = descAttribs[ 0 ].Description;
                                    }

                                    string[] parameterList = null;
                                    // The attribute type is found by name in the game assembly,
                                    // because the launcher has no reference to it.
                                    var opts = info.GetCustomAttributes( ParamOptionsAttribute ).FirstOrDefault();
                                    if ( opts != null )
                                    {
                                        // OptionType is read by reflection from the attribute
                                        // instance. Its value is cast to Type and used as an enum,
                                        // whose member names become the drop-down entries.
                                        var prop = opts.GetType().GetProperty( "OptionType" );
                                        if ( prop != null )
                                        {
                                            Type option = (Type)prop.GetValue( opts );
                                            parameterList = Enum.GetNames( option );
                                        }
                                    }

                                    // An option without the attribute, or whose attribute has no
                                    // OptionType property, gets no control.
                                    if ( parameterList != null )
                                    {
                                        description += string.Format( " (-{0}=[VALUE])", f.ToString().ToLower() );

                                        var optionControl = new Controls.ParamOptionsControl( f.ToString(), parameterList );
                                        optionControl.ToolTip = description;

                                        // A saved value that no longer names an entry leaves the
                                        // first entry selected, because the Value setter ignores
                                        // text that matches nothing.
                                        if ( settings.OptionsParams.ContainsKey( f.ToString() ) )
                                            optionControl.Value = settings.OptionsParams[ f.ToString() ];

                                        m_flags.Children.Add( optionControl );
                                    }
                                }
                            }
                        }
                        // Which exe counts as first depends on the order GetFiles returns them,
                        // and that order is not guaranteed.
                        break; // accepts only the first exe with settings
                    }
                }
            }
        }

        /// <summary>
        /// Close button clicked
        /// </summary>
        private void CancelClick( object sender, RoutedEventArgs e )
        {
            Close();
        }

        /// <summary>
        /// Run the game with the argument parameters
        /// </summary>
        private void LaunchClick( object sender, RoutedEventArgs e )
        {
            // With no game exe found there is nothing to start.
            if ( exePath.Length == 0 )
                return;

            var process = new System.Diagnostics.Process();
            process.StartInfo.FileName = exePath;
            // The extra text goes first, so arguments typed by hand come before the generated
            // ones.
            process.StartInfo.Arguments = m_extraParams.Text;

            // Children are visited in the order FindSettings added them, so flags come before
            // options. Example: extra text -w 800, with Windowed checked and Quality set to High,
            // gives -w 800 -windowed -Quality=High.
            foreach ( var flag in m_flags.Children )
            {
                if ( flag is WpfControls.CheckBox )
                {
                    var cb = (WpfControls.CheckBox)flag;
                    if ( cb.IsChecked != null )
                    {
                        if ( cb.IsChecked.Value )
                        {
                            // A space is added only when something is already there, so there is
                            // no leading space when the extra text is empty.
                            if ( process.StartInfo.Arguments.Length > 0 )
                                process.StartInfo.Arguments += " ";
                            // Flag names are lowercased to match the -name form shown in their
                            // tooltips.
                            process.StartInfo.Arguments += "-" + cb.Content.ToString().ToLower();
                        }
                    }
                }
                else if ( flag is ParamOptionsControl )
                {
                    var ctrl = (ParamOptionsControl)flag;
                    if ( process.StartInfo.Arguments.Length > 0 )
                        process.StartInfo.Arguments += " ";
                    // The option name keeps its original case, and the value is the selected enum
                    // name.
                    process.StartInfo.Arguments += "-" + ctrl.OptionName + "=" + ctrl.Value;
                }
            }

            // The launcher does not wait for the game. The Close that follows triggers
            // SaveSettings through Closing.
            process.Start();
            Close();
        }

        private void ValidateClick( object sender, RoutedEventArgs e )
        {
            ValidateDependenciesWindow w = new ValidateDependenciesWindow();
            // ShowDialog blocks this window until the dependency list is closed.
            w.ShowDialog();
        }
    }
}
