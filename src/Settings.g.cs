// The named fields and InitializeComponent that a phone build generates from Settings.xaml.
namespace MyTimeline
{
    using Microsoft.Phone.Controls;
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;

    public partial class Settings
    {
        internal Grid LayoutRoot;
        internal TextBlock txtHelp;
        internal TextBlock txtAbout;
        private bool _contentLoaded;

        [DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (!this._contentLoaded)
            {
                this._contentLoaded = true;
                Application.LoadComponent(this, new Uri("/MyTimeline;component/Settings.xaml", UriKind.Relative));
                this.LayoutRoot = (Grid)base.FindName("LayoutRoot");
                this.txtHelp = (TextBlock)base.FindName("txtHelp");
                this.txtAbout = (TextBlock)base.FindName("txtAbout");
            }
        }
    }
}
