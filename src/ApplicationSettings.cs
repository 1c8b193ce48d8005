using System;
using System.Windows;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.IO.IsolatedStorage;

#if WINDOWS_PHONE
using AppCore;
#endif

namespace MyTimeline
{
    public class ApplicationSettings
    {
        /// <summary>
        /// Increments the application settings, saving the number that the app has been opened once this session.
        /// </summary>
        public static void ApplicationOpened()
        {
            int timesOpened = 0;
            if (IsolatedStorageSettings.ApplicationSettings.Contains("ApplicationOpened"))
                timesOpened = (int)IsolatedStorageSettings.ApplicationSettings["ApplicationOpened"];

            timesOpened++;

            IsolatedStorageSettings.ApplicationSettings["ApplicationOpened"] = timesOpened;
            IsolatedStorageSettings.ApplicationSettings.Save();
        }

        /// <summary>
        /// How many sessions the user has opened this application.
        /// </summary>
        /// <returns></returns>
        public static int ApplicationOpenedCount()
        {
            int timesOpened = 0;
            if (IsolatedStorageSettings.ApplicationSettings.Contains("ApplicationOpened"))
                timesOpened = (int)IsolatedStorageSettings.ApplicationSettings["ApplicationOpened"];

            return timesOpened;
        }

        /// <summary>
        /// Stores the user id of the current user.
        /// </summary>
        public static int UserID
        {
            get
            {
                int userID = -1;
                if (IsolatedStorageSettings.ApplicationSettings.Contains("UserID"))
                {
                    userID = (int)IsolatedStorageSettings.ApplicationSettings["UserID"];
                }
                return userID;
            }
            set
            {
                IsolatedStorageSettings.ApplicationSettings["UserID"] = value;
                IsolatedStorageSettings.ApplicationSettings.Save();
            }
        }
    }
}
