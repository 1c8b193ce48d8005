// The named fields and InitializeComponent that a phone build generates from TimeLineView.xaml.
namespace MyTimeline
{
    using Microsoft.Phone.Controls;
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;

    public partial class TimeLineView
    {
        internal Grid LayoutRoot;
        internal ScrollViewer objScrollView;
        internal Grid objGrid;
        internal PerformanceProgressBar objProgress;
        private bool _contentLoaded;

        [DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (!this._contentLoaded)
            {
                this._contentLoaded = true;
                Application.LoadComponent(this, new Uri("/MyTimeline;component/TimeLineView.xaml", UriKind.Relative));
                this.LayoutRoot = (Grid)base.FindName("LayoutRoot");
                this.objScrollView = (ScrollViewer)base.FindName("objScrollView");
                this.objGrid = (Grid)base.FindName("objGrid");
                this.objProgress = (PerformanceProgressBar)base.FindName("objProgress");
            }
        }
    }
}
