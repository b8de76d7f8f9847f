/*
 * Code-behind for the info dialog. It sets the window icon and fonts on creation, closes on Escape
 * or the OK button, opens clicked links with the system's default handler, and shuts down the
 * dispatcher once closed.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using BelraVex.ObmeRix.Resources;
using static BelraVex.ObmeRix.UI.ControlStyleUtils;

namespace ElsaVel.UI
{
    /// <summary>
    /// Interaction logic for InfoWindow
    /// </summary>
    public partial class InfoWindow
    {
        public InfoWindow()
        {
            InitializeComponent();
            // Int32Rect.Empty converts the whole icon.
            Icon = Imaging.CreateBitmapSourceFromHIcon( Package.Handle, Int32Rect.Empty,
                BitmapSizeOptions.FromEmptyOptions() );
            WPFFontSettings fontSettings = new WPFFontSettings();
            fontSettings.SetFontSettingsForWindow( this );
        }

        private void Window_KeyDown( object sender, KeyEventArgs e )
        {
            if ( e.Key == Key.Escape )
            {
                Close();
                return;
            }

            // Keys other than Escape go on to the base handler.
            base.OnKeyDown( e );
        }

        private void OkButton_Click( object sender, RoutedEventArgs e )
        {
            Close();
        }

        private void Window_Closed( object sender, System.EventArgs e )
        {
            // Ends this thread's dispatcher when the window closes, because Main shows the window
            // directly from ShowInfoWindow.
            Dispatcher.InvokeShutdown();
        }

        private void Hyperlink_RequestNavigate( object sender, RequestNavigateEventArgs e )
        {
            Hyperlink hyperlink = sender as Hyperlink;
            // Process.Start opens the link's address with its default handler.
            if ( hyperlink != null )
                Process.Start( hyperlink.NavigateUri.ToString() );
        }
    }
}
