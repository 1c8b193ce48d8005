// The named fields and InitializeComponent that a phone build generates from NewUI.xaml.
namespace MyTimeline
{
    using Microsoft.Phone.Controls;
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;

    public partial class NewUI
    {
        internal Grid LayoutRoot;
        private bool _contentLoaded;

        [DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (!this._contentLoaded)
            {
                this._contentLoaded = true;
                Application.LoadComponent(this, new Uri("/MyTimeline;component/NewUI.xaml", UriKind.Relative));
                this.LayoutRoot = (Grid)base.FindName("LayoutRoot");
            }
        }
    }
}
