using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Reflection;
using System.Threading;
using System.Windows.Threading;
using Emulator;
using Microsoft.Phone.BackgroundTransfer;
using Microsoft.Phone.Shell;
using MyTimeline;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MyTimeline.Tests
{
    /// <summary>Starts the app on the emulator, as after a fresh install: an empty store, no tiles, no transfers.</summary>
    public static class Start
    {
        public static StringWriter Output;
        private static Phone last;

        public static void Clean()
        {
            StopPolling();
            Dispatcher.RunPending();
            using (var store = IsolatedStorageFile.GetUserStoreForApplication()) store.Remove();
            IsolatedStorageSettings.ApplicationSettings.Clear();
            NewProcess();
            foreach (var tile in ShellTile.ActiveTiles) tile.Delete();
            foreach (var request in BackgroundTransferService.Requests) BackgroundTransferService.Remove(request);
            Microsoft.Phone.Marketplace.LicenseInformation.Trial = true;
        }

        /// <summary>As when the app starts in a new process: the view model is made again.</summary>
        public static void NewProcess()
        {
            typeof(App).GetField("viewModel", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        /// <summary>A phone showing the given page; answers are the lines message boxes read.</summary>
        public static Phone Phone(string uri = "/MainPage.xaml", string answers = "")
        {
            Output = new StringWriter();
            Console.SetOut(Output);
            Console.SetIn(new StringReader(answers));
            StopPolling();
            return last = new Phone(uri);
        }

        /// <summary>
        /// One app runs at a time: the main page the last phone shows stops its poll timer, which
        /// would otherwise read the next app's lists on its own thread, at the same time as its page.
        /// </summary>
        private static void StopPolling()
        {
            var page = last == null ? null : last.Page as MainPage;
            var timer = page == null ? null : (Timer)typeof(MainPage).GetField("pollTimer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(page);
            if (timer == null) return;
            using (var stopped = new ManualResetEvent(false))
                if (timer.Dispose(stopped)) stopped.WaitOne();
        }
    }
}
