/*
 * Shows one named launcher option as a label beside a drop-down of allowed values. It exposes the
 * chosen text so the main window can save it and build a -Name=Value argument from it.
 */
using System.Windows.Controls;

namespace Launcher.Controls
{
    public partial class ParamOptionsControl : UserControl
    {
        public ParamOptionsControl( string name, string[] options )
        {
            InitializeComponent();
            m_optionName.Content = name;
            foreach( var opt in options )
                m_options.Items.Add( opt );
            m_options.SelectedIndex = 0;
        }

        public string OptionName
        {
            get { return (string)m_optionName.Content; }
        }

        public string Value
        {
            get
            {
                if ( m_options.SelectedItem != null )
                    return ( m_options.SelectedItem.ToString() );
                return ( "" );
            }
            set
            {
                // Each item's text is compared exactly and the last match wins. A value that
                // matches no item leaves the current selection unchanged.
                for ( int i=0; i<m_options.Items.Count; ++i )
                {
                    if ( m_options.Items[ i ].ToString() == value )
                        m_options.SelectedIndex = i;
                }
            }
        }
    }
}
