/*
 * Holds the timeline data model: a project with an ID, name, header mode and items, where each
 * item lists the grid cells it covers in Coords. A helper pairs a generated header element with
 * its item so headers can be ordered by column. Projects compare and hash by ID alone, and only
 * Status raises PropertyChanged. Comparing two HeaderFix values sorts both items' Coords in place.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using AppCore;

namespace MyTimeline
{
    public class TimeLineProject : System.ComponentModel.INotifyPropertyChanged
    {

        /// <summary>
        /// Items starts empty and Shared false; ID, Name and the other strings stay null until set.
        /// </summary>
        public TimeLineProject()
        {
            this.Items = new List<TimeItem>();
            this.Shared = false;
        }

        public string Name { get; set; } 
        public string ID { get; set; } 
        public TimeLineHeaders HeaderType { get; set; } 
        public List<TimeItem> Items { get; set; }
        public string Thumbnail { get; set; }
        public bool Shared { get; set; }
        public bool Canceled { get; set; }

        private string status;

        public string Status
        {
            get { return status; }
            set 
            {
                status = value;
                NotifyPropertyChanged("Status");
            }
        }


        /// <summary>
        /// Equality rests only on ID, so list lookups such as Remove and Contains match any project
        /// with the same ID; this.ID must be non-null or the call throws.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is TimeLineProject)
            {
                bool ret = true;

                if (!this.ID.Equals(((TimeLineProject)obj).ID))
                    ret = false;

                return ret;

            }

            return false;
        }

        public override int GetHashCode()
        {
            return this.ID.GetHashCode();
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        // NotifyPropertyChanged will raise the PropertyChanged event passing the
        // source property that is being updated.
        private void NotifyPropertyChanged(string propertyName)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Read fresh from ThemeManager on every get, and no change notification is raised for it.
        /// </summary>
        public SolidColorBrush AccentBrush
        {
            get
            {
                return ThemeManager.GetAccentBrush();
            }
        }
        public SolidColorBrush FontBrush
        {
            get
            {
                return ThemeManager.GetFontBrush();
            }
        }
    }

    public class TimeItem : IComparable<TimeItem>
    {
        public DateTime Date { get; set; }
        public string ImageName { get; set; }
        public string Text { get; set; }
        public int FontSize { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public Color BackgroundColour { get; set; }
        public List<Deuce<int, int>> Coords { get; private set; }

        public TimeItem()
        {
            Coords = new List<Deuce<int, int>>();
        }

        #region Sorting

        /// <summary>
        /// Orders by the One value of whatever coordinate is stored first, without sorting Coords
        /// first; an item with no coordinates throws here.
        /// </summary>
        public int CompareTo(TimeItem other)
        {
            //Ascending
            return this.Coords[0].One.CompareTo(other.Coords[0].One);
        }

        #endregion
    }

    public class HeaderFix : IComparable<HeaderFix>
    {
        public DateTime Date { get; set; }
        public Border Header { get; set; }
        public TimeItem Item { get; set; }
        public HeaderFix() { }
        public HeaderFix(DateTime dt, Border head, TimeItem i)
        {
            this.Date = dt;
            this.Header = head;
            this.Item = i;
        }

        #region IComparable<HeaderFix> Members

        /// <summary>
        /// Both items' Coords are sorted in place before comparing, so after headers are sorted
        /// each item's First coordinate is its sorted first cell.
        /// </summary>
        public int CompareTo(HeaderFix other)
        {
            this.Item.Coords.Sort();
            other.Item.Coords.Sort();
            return this.Item.Coords.First().One.CompareTo(other.Item.Coords.First().One);
        }

        #endregion
    }
}
