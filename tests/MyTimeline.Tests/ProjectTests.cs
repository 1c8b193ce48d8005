using System;
using System.Linq;
using System.Windows.Media;
using Xunit;

namespace MyTimeline.Tests
{
    public class ProjectTests
    {
        [Fact]
        public void A_created_project_is_saved_and_loaded_with_its_items()
        {
            Start.Clean();
            Start.Phone();
            string id = FileManager.CreateProject("Holiday");
            var item = new TimeItem() { Date = new DateTime(2024, 5, 3), Text = "Beach", FontSize = 20, BackgroundColour = Colors.Red };
            item.Coords.Add(new Deuce<int, int>(1, 0));
            App.ViewModel.CurrentProject.Items.Add(item);
            FileManager.SaveProject(App.ViewModel.CurrentProject);

            var loaded = FileManager.LoadAllProjects().Single();
            Assert.Equal(id, loaded.ID);
            Assert.Equal("Holiday", loaded.Name);
            var back = loaded.Items.Single();
            Assert.Equal("Beach", back.Text);
            Assert.Equal(Colors.Red, back.BackgroundColour);
            Assert.Equal(new Deuce<int, int>(1, 0), back.Coords.Single());
        }
    }
}
