// The named fields and InitializeComponent that a phone build generates from MainPage.xaml.
namespace MyTimeline
{
    using Microsoft.Phone.Controls;
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;

    public partial class MainPage
    {
        internal Grid LayoutRoot;
        internal Panorama objPanorama;
        internal ListBox lstAll;
        internal Microsoft.Advertising.Mobile.UI.AdControl addAll;
        internal ListBox lstShared;
        internal Microsoft.Advertising.Mobile.UI.AdControl addShare;
        internal ListBox lstActions;
        internal AppCore.SilentNotification objNotify;
        private bool _contentLoaded;

        [DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (!this._contentLoaded)
            {
                this._contentLoaded = true;
                Application.LoadComponent(this, new Uri("/MyTimeline;component/MainPage.xaml", UriKind.Relative));
                this.LayoutRoot = (Grid)base.FindName("LayoutRoot");
                this.objPanorama = (Panorama)base.FindName("objPanorama");
                this.lstAll = (ListBox)base.FindName("lstAll");
                this.addAll = (Microsoft.Advertising.Mobile.UI.AdControl)base.FindName("addAll");
                this.lstShared = (ListBox)base.FindName("lstShared");
                this.addShare = (Microsoft.Advertising.Mobile.UI.AdControl)base.FindName("addShare");
                this.lstActions = (ListBox)base.FindName("lstActions");
                this.objNotify = (AppCore.SilentNotification)base.FindName("objNotify");
            }
        }
    }
}
