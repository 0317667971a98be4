/*
 * A read-only window that writes the configuration held by MainWindow.M_Configuration into
 * SettingsText as name=value lines; the Close button closes it.
 */
using System.Windows;

namespace AppV_SelfServe
{
    /// <summary>
    /// Interaction logic for Settings.xaml: shows the configuration read from the registry by ToolConfig
    /// </summary>
    public partial class Settings : Window
    {
        public Settings()
        {
            InitializeComponent();
            // The configuration is read once, in the constructor, so a change made while the
            // window is open does not show until the window is reopened.
            Classes.ToolConfig c = MainWindow.M_Configuration;
            // Lines are joined with \r\n. A null string value shows as empty text, because string
            // concatenation treats null as "".
            SettingsText.Text = "ApplicationsOU=" + c.R_OU
                + "\r\nContentURI=" + c.R_URI
                + "\r\nEventLogLevel=" + c.R_EventLogLevel.ToString()
                + "\r\nAutoApply=" + c.R_AutoApply.ToString()
                + "\r\nTimerValue=" + c.R_TimerValue + " sec"
                + "\r\nUseAD=" + c.R_UseAD.ToString()
                + "\r\nUnpublishWhenNotAuthorized=" + c.R_Do_Unpublish.ToString()
                + "\r\nRemoveWhenNotAuthorizedUser=" + c.R_Do_RemoveUser.ToString()
                + "\r\nRemoveWhenNotAuthorizedMachine=" + c.R_Do_RemoveMachine.ToString()
                + "\r\nShowUnavailable=" + c.R_ShowUnavailable.ToString()
                + "\r\nConnection group extension=" + c.R_ConnGroupExt;
        }

        private void Button_Click_Close(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
