/*
 * Declares the timeline header granularity levels and the kinds of items a timeline can show.
 */
using System.Windows;
using System.Windows.Controls;
using System.IO.IsolatedStorage;
using System.Xml.Serialization;

namespace MyTimeline
{
    public enum TimeLineHeaders
    {
        None,
        Year,
        Month,
        Day
    }

    public enum TimeItemTypes
    {
        FullImage,
        HalfImage,
        Text
    }
}
