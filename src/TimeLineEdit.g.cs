// The named fields and InitializeComponent that a phone build generates from TimeLineEdit.xaml.
namespace MyTimeline
{
    using Microsoft.Phone.Controls;
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;

    public partial class TimeLineEdit
    {
        internal Grid LayoutRoot;
        internal ScrollViewer objScrollView;
        internal Grid objGrid;
        internal PerformanceProgressBar objProgress;
        internal System.Windows.Controls.Primitives.Popup objEditItem;
        internal Border objBorder;
        internal DatePicker objDate;
        internal ListPicker objInputType;
        internal StackPanel objTextOptions;
        internal TextBox txtInput;
        internal ListPicker objBackgroundColour;
        internal Grid grdFontSize;
        internal TextBlock txtFontSize;
        internal StackPanel objImageOptions;
        internal Image objIcon;
        internal Button btnEditItemOk;
        internal Button btnEditItemCancel;
        internal Button btnDeleteItem;
        internal System.Windows.Controls.Primitives.Popup objNewTimeLine;
        internal TextBox txtName;
        internal ListPicker lstTimeLineType;
        internal Image objTimeLineIcon;
        internal Button btnNewTimelineOk;
        internal Button btnNewTimelineCancel;
        internal AppCore.SilentNotification objNotify;
        private bool _contentLoaded;

        [DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (!this._contentLoaded)
            {
                this._contentLoaded = true;
                Application.LoadComponent(this, new Uri("/MyTimeline;component/TimeLineEdit.xaml", UriKind.Relative));
                this.LayoutRoot = (Grid)base.FindName("LayoutRoot");
                this.objScrollView = (ScrollViewer)base.FindName("objScrollView");
                this.objGrid = (Grid)base.FindName("objGrid");
                this.objProgress = (PerformanceProgressBar)base.FindName("objProgress");
                this.objEditItem = (System.Windows.Controls.Primitives.Popup)base.FindName("objEditItem");
                this.objBorder = (Border)base.FindName("objBorder");
                this.objDate = (DatePicker)base.FindName("objDate");
                this.objInputType = (ListPicker)base.FindName("objInputType");
                this.objTextOptions = (StackPanel)base.FindName("objTextOptions");
                this.txtInput = (TextBox)base.FindName("txtInput");
                this.objBackgroundColour = (ListPicker)base.FindName("objBackgroundColour");
                this.grdFontSize = (Grid)base.FindName("grdFontSize");
                this.txtFontSize = (TextBlock)base.FindName("txtFontSize");
                this.objImageOptions = (StackPanel)base.FindName("objImageOptions");
                this.objIcon = (Image)base.FindName("objIcon");
                this.btnEditItemOk = (Button)base.FindName("btnEditItemOk");
                this.btnEditItemCancel = (Button)base.FindName("btnEditItemCancel");
                this.btnDeleteItem = (Button)base.FindName("btnDeleteItem");
                this.objNewTimeLine = (System.Windows.Controls.Primitives.Popup)base.FindName("objNewTimeLine");
                this.txtName = (TextBox)base.FindName("txtName");
                this.lstTimeLineType = (ListPicker)base.FindName("lstTimeLineType");
                this.objTimeLineIcon = (Image)base.FindName("objTimeLineIcon");
                this.btnNewTimelineOk = (Button)base.FindName("btnNewTimelineOk");
                this.btnNewTimelineCancel = (Button)base.FindName("btnNewTimelineCancel");
                this.objNotify = (AppCore.SilentNotification)base.FindName("objNotify");
            }
        }
    }
}
