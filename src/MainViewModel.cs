/*
 * Holds the main page's state: the user's projects, the shared projects and a fixed list of menu
 * actions, each created on first read and then kept in its field. Both project lists come from
 * FileManager. ClearItems drops the user list so that the next read of Items loads it again.
 * CurrentPath and CurrentProject combine into CurrentProjectPath.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using AppCore;

namespace MyTimeline
{
	public class MainViewModel : CoreViewModel
	{
		private ObservableCollection<TimeLineProject> items;
        private ObservableCollection<TimeLineProject> sharedItems;
        private ObservableCollection<ActionItem> actions;

        public ObservableCollection<TimeLineProject> Items
        {
            get
            {
                if (items == null)
                {
                    // Loaded once; later reads return the same instance, so bindings keep seeing
                    // it instead of a fresh load.
                    items = FileManager.LoadAllProjects();
                }

                return items;
            }
        }

        public ObservableCollection<TimeLineProject> SharedItems
        {
            get
            {
                if (sharedItems == null)
                {
                    sharedItems = FileManager.LoadSharedProjects();
                }

                return sharedItems;
            }
        }

        public ObservableCollection<ActionItem> Actions
        {
            get
            {
                if (actions == null)
                {
                    actions = new ObservableCollection<ActionItem>();

                    // Both entries use the same icon; the list is built once and never rebuilt.
                    actions.Add(new ActionItem() { Name = "Add New", Image="Images/icon.png" });
                    actions.Add(new ActionItem() { Name = "Settings", Image = "Images/icon.png" });
                    
                }

                return actions;
            }
        }

        public TimeLineProject CurrentProject { get; set; }

        public string CurrentPath { get; set; }

        /// <summary>
        /// With no current project this is just the root folder, for example "projects"; otherwise
        /// it is "projects/" plus the project ID.
        /// </summary>
        public string CurrentProjectPath
        {
            get
            {
                if (CurrentProject == null)
                    return CurrentPath;
                else
                    return CurrentPath + "/" + CurrentProject.ID;
            }

           
        }

        public string PhoneID
        {
            get
            {
                // The raw id bytes are Base64-encoded into text. Nothing is cached, so every read
                // queries the device again.
                byte[] id = (byte[])Microsoft.Phone.Info.DeviceExtendedProperties.GetValue("DeviceUniqueId");

                return System.Convert.ToBase64String(id);
            }
        }

		

		public MainViewModel()
		{
            CurrentPath = "projects";
		}

        public void ClearItems()
        {
            // Clearing first empties the instance any binding still holds. Nulling the field makes
            // the next Items read load from FileManager.
            items.Clear();
            items = null;
        }
		


	}

    public class ActionItem
    {
        public string Name { get; set; }
        public string Image { get; set; }
        /// <summary>
        /// Both brushes come from ThemeManager on every read instead of being stored on the item.
        /// </summary>
        public SolidColorBrush AccentBrush { get { return ThemeManager.GetAccentBrush(); } }
        public SolidColorBrush FontBrush { get { return ThemeManager.GetFontBrush(); } }
    }
}
