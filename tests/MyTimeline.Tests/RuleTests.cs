/*
 * Checks the rules the editor enforces before it accepts input: a selection must form a rectangle,
 * an item needs text or an image, and its date may not be earlier than the squares to its left.
 * Also covers how headers of neighbouring items merge by period, the font size range, the
 * one-timeline limit in trial mode and when the review prompt appears. Refusals are read through
 * Editor.Notification or the captured console output.
 */
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Xunit;

namespace MyTimeline.Tests
{
    /// <summary>The rules the jobs rest on: selections, dates, headers, font sizes, trial and review prompts.</summary>
    public class RuleTests
    {
        public RuleTests() { Start.Clean(); }

        [Fact]
        public void Add_needs_selected_squares_that_make_a_rectangle()
        {
            var phone = Editor.NewTimeline("Holiday");
            phone.Do("bar Add");
            Assert.Equal("Please select one or more squares to edit", Editor.Notification(phone));

            Editor.TapSquare(phone, 0, 0);
            // Squares (0,0), (1,0) and (0,1) form an L, which is refused without opening the edit
            // popup.
            Editor.TapSquare(phone, 1, 0);
            Editor.TapSquare(phone, 0, 1);
            phone.Do("bar Add");
            Assert.Equal("Please make sure your selection makes up a square", Editor.Notification(phone));
            Assert.False(((Popup)phone.Find("objEditItem")).IsOpen);

            // Tapping (0,1) again deselects it, leaving (0,0) and (1,0), which form a rectangle.
            Editor.TapSquare(phone, 0, 1);
            phone.Do("bar Add");
            Assert.True(((Popup)phone.Find("objEditItem")).IsOpen);
        }

        [Fact]
        public void An_item_needs_text_or_an_image_and_a_date_not_before_the_squares_left_of_it()
        {
            var phone = Editor.NewTimeline("Holiday");
            Editor.AddText(phone, "2024-05-03", "", 0, 0);
            Assert.Equal("Please select an image or some text", Editor.Notification(phone));
            phone.Do("tap btnEditItemCancel");
            // The refused square stays selected, so it is tapped again to clear it before the next
            // item.
            Editor.TapSquare(phone, 0, 0);

            Editor.AddText(phone, "2024-05-03", "Beach", 1, 0);
            // Square (2,1) lies right of Beach at (1,0), dated 05-03, so 05-02 is refused and
            // nothing is added.
            Editor.AddText(phone, "2024-05-02", "Before", 2, 1);
            Assert.Equal("The date in this square must be later then the previous squares", Editor.Notification(phone));
            Assert.Single(App.ViewModel.CurrentProject.Items);

            // An equal date is accepted; only an earlier one is refused.
            phone.Do("set objDate Value 2024-05-03");
            phone.Do("tap btnEditItemOk");
            Assert.Equal(2, App.ViewModel.CurrentProject.Items.Count);

            var before = App.ViewModel.CurrentProject.Items.Single(i => i.Text == "Before");
            Editor.TapItem(phone, before);
            // Setting Text with no value empties the field, which editing refuses just as adding
            // does.
            phone.Do("set txtInput Text");
            phone.Do("tap btnEditItemOk");
            Assert.Equal("Please select an image or some text", Editor.Notification(phone));
            phone.Do("set txtInput Text Before");
            phone.Do("set objDate Value 2024-05-01");
            phone.Do("tap btnEditItemOk");
            Assert.Equal("The date in this square must be later then the previous squares", Editor.Notification(phone));
            phone.Do("tap btnEditItemCancel");
            // Cancelling after the refused edits leaves the item's text and date unchanged.
            Assert.Equal("Before", before.Text);
            Assert.Equal(new System.DateTime(2024, 5, 3), before.Date);
        }

        [Theory]
        [InlineData(1, new[] { "3/5", "4/5", "1/6", "1/1" }, new[] { 165.0, 165.0, 165.0, 165.0 })]
        [InlineData(2, new[] { "May", "June", "January" }, new[] { 340.0, 165.0, 165.0 })]
        [InlineData(3, new[] { "2024", "2025" }, new[] { 515.0, 165.0 })]
        public void Headers_of_neighbouring_items_in_one_period_are_merged(int headerType, string[] texts, double[] widths)
        {
            var phone = Editor.NewTimeline("Holiday", headerType);
            Editor.AddText(phone, "2024-05-03", "A", 0, 0);
            Editor.AddText(phone, "2024-05-04", "B", 1, 0);
            Editor.AddText(phone, "2024-06-01", "C", 2, 0);
            Editor.AddText(phone, "2025-01-01", "D", 3, 0);

            // Header borders are the grid's Border children with no Tag, while item borders carry
            // their item.
            var headers = ((Grid)phone.Find("objGrid")).Children.OfType<Border>().Where(b => b.Tag == null).ToList();
            Assert.Equal(texts, headers.Select(h => ((TextBlock)h.Child).Text));
            Assert.Equal(widths, headers.Select(h => h.Width));
        }

        [Fact]
        public void Font_size_steps_by_two_between_18_and_100()
        {
            var phone = Editor.NewTimeline("Holiday");
            Editor.TapSquare(phone, 0, 0);
            phone.Do("bar Add");
            // Child 2 of the font grid lowers the size and child 3 raises it; one step down
            // already reaches the floor of 18.
            phone.Do("tap grdFontSize/2");
            Assert.Equal("18", ((TextBlock)phone.Find("txtFontSize")).Text);
            // From 18, 41 steps of 2 reach 100, so the 50 taps show the size stops there.
            for (int i = 0; i < 50; i++) phone.Do("tap grdFontSize/3");
            Assert.Equal("100", ((TextBlock)phone.Find("txtFontSize")).Text);
            phone.Do("tap grdFontSize/2");
            Assert.Equal("98", ((TextBlock)phone.Find("txtFontSize")).Text);
        }

        [Fact]
        public void In_trial_a_second_timeline_is_refused_with_the_upgrade_prompt()
        {
            var phone = Editor.NewTimeline("Holiday", answers: "ok\n");
            phone.Do("bar Save");
            // The second Add New in trial mode stays on the main page and shows the trial prompt,
            // whose ok answer opens the store's detail page.
            phone.Do("select lstActions 0");

            Assert.IsType<MainPage>(phone.Page);
            Assert.Contains("Trial: In trial mode you can only create one timeline.", Start.Output.ToString());
            Assert.Contains("[store] detail page", Start.Output.ToString());

            Microsoft.Phone.Marketplace.LicenseInformation.Trial = false;
            // With trial off, Add New on a fresh phone opens the editor.
            phone = Start.Phone();
            phone.Do("select lstActions 0");
            Assert.IsType<TimeLineEdit>(phone.Page);
        }

        [Fact]
        public void The_review_prompt_comes_on_the_twelfth_open_only()
        {
            // The opened counter is preset so that the first start here shows no prompt and the
            // second one does.
            IsolatedStorageSettings.ApplicationSettings["ApplicationOpened"] = 10;
            Start.Phone();
            Assert.DoesNotContain("Review:", Start.Output.ToString());

            Start.Phone(answers: "ok\n");
            Assert.Contains("Review: If you like this app", Start.Output.ToString());
            Assert.Contains("[store] review page", Start.Output.ToString());
            Assert.Equal(13, ApplicationSettings.ApplicationOpenedCount());
        }
    }
}
