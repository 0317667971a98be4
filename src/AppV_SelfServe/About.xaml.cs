/*
 * Shows the About window with the entry assembly's version in the AboutVersion label; the OK
 * button closes the window.
 */
using System.Reflection;
using System.Windows;

namespace AppV_SelfServe
{
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    public partial class About : Window
    {
        public About()
        {
            InitializeComponent();
            AboutVersion.Content = "Version " + Assembly.GetEntryAssembly().GetName().Version.ToString();
        }

        private void Button_Click_OK(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
