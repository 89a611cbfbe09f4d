using SmartProfiles.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace SmartProfiles
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            versionTxt.Text =  "v" + App.AppVersion;
            messageTxt.Text = StringResources.Get("visit_website");
        }
        private void BrowseProfilesButton_Click(object sender, RoutedEventArgs e)
        {
        }
        private void MyProfilesButton_Click(object sender, RoutedEventArgs e)
        {
        }
        private void SettingsButton_Click(object sender, RoutedEventArgs e)
        {
        }

    }

}
