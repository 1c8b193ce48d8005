/*
 * Code-behind for the settings page: the constructor builds the application bar and then fills the
 * help and about text blocks. The bar gets a follow button that opens a web page and a review
 * button that is shown only when App.ViewModel.IsTrial is false. Each button's click handler
 * launches a phone task. The help and about text are hard-coded strings built up by concatenation.
 */
using AppCore;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Resources;
using System.IO.IsolatedStorage;


namespace MyTimeline
{
    public partial class Settings : PhoneApplicationPage
    {
        /// <summary>
        /// Both buttons are created on every call to CreateApplicationBar, even when one is left
        /// off the bar.
        /// </summary>
        ApplicationBarIconButton btnReview;
        ApplicationBarIconButton btnFollow;

        public Settings()
        {
            InitializeComponent();

            // InitializeComponent must run first, because LoadText writes to txtHelp and txtAbout,
            // which are created from the page markup.
            CreateApplicationBar();
            LoadText();
        }


        private void CreateApplicationBar()
        {
            ApplicationBar = new ApplicationBar();
            ApplicationBar.IsVisible = true;
            ApplicationBar.IsMenuEnabled = true;

            btnReview = new ApplicationBarIconButton(new Uri("Images/appbar.add.rest.png", UriKind.Relative));

            btnReview.Text = "Review";
            btnReview.Click += new EventHandler(btnReview_Click);


            btnFollow = new ApplicationBarIconButton(new Uri("Images/twitter3.png", UriKind.Relative));
            btnFollow.Text = "Follow";
            btnFollow.Click += new EventHandler(btnFollow_Click);

            // In trial mode the review button is still created and wired but never added, so it
            // cannot be clicked.
            if (!App.ViewModel.IsTrial)
                ApplicationBar.Buttons.Add(btnReview);

            ApplicationBar.Buttons.Add(btnFollow);

          
        }


        void btnFollow_Click(object sender, EventArgs e)
        {
            WebBrowserTask webBrowserTask = new WebBrowserTask();

            webBrowserTask.Uri = new Uri("http://twitter.com/togranstudios");
            // Show hands off to the phone's browser, and the app may be sent to the background.
            webBrowserTask.Show();
        }

        void btnReview_Click(object sender, EventArgs e)
        {

            MarketplaceReviewTask task = new MarketplaceReviewTask();

            // No app id is set, so the review page opens for the running app.
            task.Show();
        }

    
        private void LoadText()
        {
            // The first assignment replaces any existing text and the later lines append to it.
            // Pairs of NewLine leave a blank line between sections.
            txtHelp.Text = "Timelines" + Environment.NewLine;
            txtHelp.Text += "The timeline editor lets you select multiple squares in whatever shape or size you like as long as the result is rectangular. ";
            txtHelp.Text += "You can add any combination of Image and Text. To add an image, click on the image icon to open the image selector. ";
            txtHelp.Text += "The time of the item on the top row dictates what date will appear in the header. ";
            
            txtHelp.Text += "Don't forget to save, changes are not saved automaticaly " + Environment.NewLine + Environment.NewLine;

            txtHelp.Text += "Sharing" + Environment.NewLine;
            txtHelp.Text += "You can upload your timeline to our webserver and share the link with friends. On the upload page, make sure you ";
            txtHelp.Text += "don't leave the page until the orange text goes green. Once the upload has started your phone can finish this in the background.";
            txtHelp.Text += "There are more sharing options in the context menu on the shared list, simply hold down for a few seconds on the item to see the options";

            
            txtAbout.Text = "Timeline Version 1.2.0" + Environment.NewLine;
            txtAbout.Text += "Welveren Studios" + Environment.NewLine + Environment.NewLine;
            txtAbout.Text += "www.togranstudios.example" + Environment.NewLine + Environment.NewLine + Environment.NewLine + Environment.NewLine;
            // This is disclosure text only; nothing on this page reads the device id.
            txtAbout.Text += "This application will record your device id for licence tracking. No other information is recorded by us and the device id is simply a unique identifier of your phone.";
        }
    }
}
