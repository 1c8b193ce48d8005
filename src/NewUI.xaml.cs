using System;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

#if WINDOWS_PHONE
using AppCore;
#endif

namespace MyTimeline
{
    public partial class NewUI : PhoneApplicationPage
    {
        public NewUI()
        {
            InitializeComponent();

            CreateApplicationBar();
        }

        private void CreateApplicationBar()
        {
            ApplicationBar = new ApplicationBar();
            ApplicationBar.IsMenuEnabled = true;
            ApplicationBar.Mode = ApplicationBarMode.Minimized;
            ApplicationBar.BackgroundColor = Color.FromArgb(110, 0, 0, 0);

            var btnNew = new ApplicationBarIconButton();
            btnNew.Text = "New";
            btnNew.Click += new EventHandler(btnNew_Click);

            var mnuSettings = new ApplicationBarMenuItem("Settings");
            mnuSettings.Click += new EventHandler(mnuSettings_Click);

            ApplicationBar.Buttons.Add(btnNew);
            ApplicationBar.MenuItems.Add(mnuSettings);
        }

        private void mnuSettings_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/Settings.xaml", UriKind.Relative));
        }

        private void btnNew_Click(object sender, EventArgs e)
        {
            
        }
    }
}
