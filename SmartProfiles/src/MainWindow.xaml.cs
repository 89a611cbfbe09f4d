/*
 * Shows the app version and a localized message, and opens three sections of the website in the
 * system browser. Each button builds its link by appending a relative path to WebsiteUrl.
 */
using BRITEZA.PlatformControl.Auth;
using BRITEZA.PlatformControl.Interface;
using SmartProfiles.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace SmartProfiles
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Ends with a slash because each button appends a bare path to it.
        /// </summary>
        private const string WebsiteUrl = "https://smartprofiles.example/";
        private readonly ISystemBrowser _browser = new SystemBrowser();

        public MainWindow()
        {
            InitializeComponent();
            versionTxt.Text =  "v" + App.AppVersion;
            messageTxt.Text = StringResources.Get("visit_website");
        }
        private void BrowseProfilesButton_Click(object sender, RoutedEventArgs e)
        {
            _browser.Open(WebsiteUrl + "profiles");
        }
        private void MyProfilesButton_Click(object sender, RoutedEventArgs e)
        {
            _browser.Open(WebsiteUrl + "my-profiles");
        }
        private void SettingsButton_Click(object sender, RoutedEventArgs e)
        {
            _browser.Open(WebsiteUrl + "settings");
        }

    }

}
