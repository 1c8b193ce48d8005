using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Emulator;

namespace MyTimeline.Tests
{
    /// <summary>A person's steps in the timeline editor, through the emulator's commands.</summary>
    public static class Editor
    {
        /// <summary>Actions, Add New, a name and a header type (0 None, 1 Day, 2 Month, 3 Year), Ok.</summary>
        public static Phone NewTimeline(string name, int headerType = 0, string answers = "")
        {
            var phone = Start.Phone(answers: answers);
            phone.Do("select lstActions 0");
            phone.Do("set txtName Text " + name);
            phone.Do("select lstTimeLineType " + headerType);
            phone.Do("tap btnNewTimelineOk");
            return phone;
        }

        /// <summary>Taps the empty square at a column and row.</summary>
        public static void TapSquare(Phone phone, int column, int row)
        {
            var grid = (Grid)phone.Find("objGrid");
            var square = grid.Children.OfType<Border>().First(b => Equals(b.Tag, new Deuce<int, int>(column, row)));
            phone.Do("tap objGrid/" + grid.Children.IndexOf(square));
        }

        /// <summary>Taps the drawn item, its picture first where it has one.</summary>
        public static void TapItem(Phone phone, TimeItem item)
        {
            var grid = (Grid)phone.Find("objGrid");
            phone.Do("tap objGrid/" + grid.Children.IndexOf(grid.Children.OfType<FrameworkElement>().First(e => e.Tag == item)));
        }

        /// <summary>Selects squares given as (column, row) pairs, Add, a date and a text, Ok.</summary>
        public static void AddText(Phone phone, string date, string text, params int[] squares)
        {
            for (int i = 0; i < squares.Length; i += 2) TapSquare(phone, squares[i], squares[i + 1]);
            phone.Do("bar Add");
            phone.Do("set objDate Value " + date);
            phone.Do("set txtInput Text " + text);
            phone.Do("tap btnEditItemOk");
        }

        public static string Notification(Phone phone)
        {
            var notify = (AppCore.SilentNotification)phone.Find("objNotify");
            return notify.IsOpen ? notify.Text : null;
        }
    }
}
