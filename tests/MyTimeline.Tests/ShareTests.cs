/*
 * Covers the jobs that reach the web service. The app's requests go through the proxy that Web
 * points at a local server replacement, at a port where nothing listens, or at a raw socket
 * server. Shares go through BackgroundTransferService, so tests wait with Web.WaitFor, which runs
 * the UI dispatcher until a condition holds or ten seconds pass. SharedTimeline and KnownUser set
 * stored state directly, with no upload or user id request. Tests then check the server's recorded
 * devices and uploads, the shared list's status text, the stored project and the captured output.
 */
using System.IO;
using System.IO.Compression;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.BackgroundTransfer;
using Xunit;

namespace MyTimeline.Tests
{
    /// <summary>The jobs that talk to the web service: registration, sharing, the shared list, the user id, server deletes.</summary>
    public class ShareTests
    {
        /// <summary>
        /// Status text the shared list shows for an upload that failed.
        /// </summary>
        private const string Error = "Error uploading file, check your connection and try again";

        public ShareTests() { Start.Clean(); }

        /// <summary>A saved timeline, marked shared as after an upload, with the app started on the main page.</summary>
        private static TimeLineProject SharedTimeline()
        {
            FileManager.CreateProject("Holiday");
            var project = App.ViewModel.CurrentProject;
            // The project is marked shared and saved directly, with no upload behind it.
            project.Shared = true;
            FileManager.SaveProject(project);
            // Clearing the view model makes the next Start.Phone read the project back from
            // storage.
            Start.NewProcess();
            return project;
        }

        /// <summary>A known user id, so the main page fetches none in the background that would land in a later test.</summary>
        private static void KnownUser()
        {
            ApplicationSettings.UserID = 1;
        }

        private static string StatusOfFirstShared()
        {
            // Null when the shared list is empty.
            return App.ViewModel.SharedItems.Select(p => p.Status).FirstOrDefault();
        }

        private static void Share(Emulator.Phone phone)
        {
            // Holding the first timeline opens the share page, and button1 there starts the
            // upload.
            phone.Do("hold lstAll 0 Share");
            phone.Do("tap button1");
            // The wait runs the dispatcher until the app is back on the main page.
            Assert.True(Web.WaitFor(() => phone.Page is MainPage));
        }

        [Fact]
        public void Start_registers_the_device_with_its_trial_state()
        {
            var server = Web.Server();
            Start.Phone();
            // Registration runs in the background at start, so the test waits for the single
            // device record.
            Assert.True(Web.WaitFor(() => server.Devices.Count == 1));
            // Clean leaves trial mode on, which the request reports as paid=False.
            Assert.Equal("paid=False&name=timeline&version=1.0.0", server.Devices.Values.Single());
        }

        [Fact]
        public void Share_uploads_the_zipped_project_and_the_shared_list_follows_the_transfer()
        {
            var server = Web.Server();
            KnownUser();
            var phone = Editor.NewTimeline("Holiday");
            Editor.AddText(phone, "2024-05-03", "Beach", 0, 0);
            phone.Do("bar Save");
            string id = App.ViewModel.CurrentProject.ID;
            phone.Do("hold lstAll 0 Share");
            // Cancel on the share page goes back without uploading.
            phone.Do("bar Cancel");
            Assert.IsType<MainPage>(phone.Page);
            Share(phone);

            Assert.Single(((ListBox)phone.Find("lstShared")).Items);
            Assert.True(FileManager.LoadProject(id).Shared);
            // Uploads are keyed by user id and project id, here user 1 from KnownUser.
            Assert.True(Web.WaitFor(() => server.Uploads.ContainsKey("1/" + id)));
            using (var zip = new ZipArchive(new MemoryStream(server.Uploads["1/" + id])))
                Assert.Contains("Beach", new StreamReader(zip.GetEntry("project.xml").Open()).ReadToEnd());
            // The status follows the background transfer until it reports Completed.
            Assert.True(Web.WaitFor(() => StatusOfFirstShared() == "Completed"));
            Assert.Contains("Holiday | Completed", phone.Screen());
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // After completion the upload's zip is gone from the project folder, and one file
                // remains under shared/transfers.
                Assert.False(store.FileExists("projects/" + id + "/project.zip"));
                Assert.Single(store.GetFileNames("shared/transfers/*"));
            }
        }

        [Fact]
        public void Shared_list_opens_copies_and_posts_the_link_and_deletes_from_the_server()
        {
            var server = Web.Server();
            var project = SharedTimeline();
            // User id 7 is the one that appears in the links checked below.
            ApplicationSettings.UserID = 7;
            server.Uploads["1/" + project.ID] = new byte[] { 1 };
            var phone = Start.Phone();
            string link = "http://www.timelineshare.example/viewtimeline.aspx?id=7&project=" + project.ID;

            // Tapping a shared entry opens its link, which shows up as a browser line in the
            // output.
            phone.Do("select lstShared 0");
            Assert.Contains("[browser] " + link, Start.Output.ToString());
            phone.Do("hold lstShared 0 Copy link");
            Assert.Equal(link, Clipboard.GetText());
            Assert.Equal("Link coppied to the clipboard", Editor.Notification(phone));
            phone.Do("hold lstShared 0 Post link");
            Assert.Contains("[share link] " + link, Start.Output.ToString());
            // With no transfer queued for this entry, cancelling reports that there is nothing to
            // cancel.
            phone.Do("hold lstShared 0 Cancel Upload");
            Assert.Contains("There is no active transfer to be canceled", Start.Output.ToString());

            // Deleting from the server empties the uploads, drops the entry from the shared list
            // and clears the stored shared flag.
            phone.Do("hold lstShared 0 Delete from Server");
            Assert.True(Web.WaitFor(() => Start.Output.ToString().Contains("Your timeline has been removed from the server")));
            Assert.Empty(server.Uploads);
            Assert.Empty(((ListBox)phone.Find("lstShared")).Items);
            Assert.False(FileManager.LoadProject(project.ID).Shared);
        }

        [Fact]
        public void The_user_id_is_fetched_and_kept_and_a_link_waits_for_it()
        {
            SharedTimeline();
            // No server answers, so the user id stays unknown.
            Web.NoServer();
            var phone = Start.Phone();
            phone.Do("select lstShared 0");
            Assert.Equal("Your user ID is unkown, please try again in a moment.", Editor.Notification(phone));
            // The refused tap also resets the list's selection.
            Assert.Equal(-1, ((ListBox)phone.Find("lstShared")).SelectedIndex);

            // The requests made without a server have failed before it comes, and Copy link asks
            // once where a tap asks twice (resetting the selection asks again): no answer is left
            // to land in a later test.
            phone.Do("wait 1");
            Web.Server();
            // Copy link asks for the user id again, which the server now answers with 1.
            phone.Do("hold lstShared 0 Copy link");
            Assert.True(Web.WaitFor(() => ApplicationSettings.UserID == 1));
            phone.Do("select lstShared 0");
            // Once the id is kept, the link carries it.
            Assert.Contains("[browser] http://www.timelineshare.example/viewtimeline.aspx?id=1&", Start.Output.ToString());
        }

        [Fact]
        public void Delete_removes_the_upload_from_the_server_too()
        {
            var server = Web.Server();
            var project = SharedTimeline();
            KnownUser();
            server.Uploads["1/" + project.ID] = new byte[] { 1 };
            var phone = Start.Phone(answers: "ok\n");
            // Deleting a shared timeline locally, confirmed by the ok answer, also removes its
            // upload from the server.
            phone.Do("hold lstAll 0 Delete");
            Assert.True(Web.WaitFor(() => server.Uploads.IsEmpty));
            Assert.Empty(((ListBox)phone.Find("lstShared")).Items);
        }

        [Theory]
        [InlineData(TransferStatus.WaitingForExternalPower, "Waiting for external power")]
        [InlineData(TransferStatus.WaitingForExternalPowerDueToBatterySaverMode, "Waiting for external power due to battery saver mode")]
        [InlineData(TransferStatus.WaitingForNonVoiceBlockingNetwork, "Waiting for network availability")]
        [InlineData(TransferStatus.WaitingForWiFi, "Waiting for WiFi")]
        [InlineData(TransferStatus.Transferring, "Transferring")]
        public void Each_transfer_state_has_its_status_text(TransferStatus status, string text)
        {
            // DownloadMessage maps each transfer status to the text shown in the shared list.
            Assert.Equal(text, FileManager.DownloadMessage(status));
        }

        [Fact]
        public void A_failed_upload_shows_the_error_and_a_cancelled_one_says_so()
        {
            Web.NoServer();
            var phone = Editor.NewTimeline("Holiday");
            phone.Do("bar Save");
            Share(phone);
            // With no server the upload fails and the shared entry shows the error text.
            Assert.True(Web.WaitFor(() => StatusOfFirstShared() == Error));

            phone.Do("hold lstShared 0 Cancel Upload");
            // Cancelling removes the request from the transfer service, and the status turns to
            // Canceled.
            Assert.Empty(BackgroundTransferService.Requests);
            Assert.True(Web.WaitFor(() => StatusOfFirstShared() == "Canceled"));
        }

        [Fact]
        public void Five_pending_transfers_refuse_a_sixth()
        {
            // The raw server accepts connections and never answers, so every share stays pending.
            Web.Raw(null);
            var phone = Editor.NewTimeline("Holiday");
            phone.Do("bar Save");
            for (int i = 0; i < 5; i++) Share(phone);
            Assert.Equal(5, BackgroundTransferService.Requests.Count());

            phone.Do("hold lstAll 0 Share");
            phone.Do("tap button1");
            // The sixth share is refused with the service's limit message, and no request is
            // added.
            Assert.True(Web.WaitFor(() => Start.Output.ToString().Contains("The maximum number of background file transfer requests for this application has been exceeded.")));
            Assert.Equal(5, BackgroundTransferService.Requests.Count());
        }

        [Fact]
        public void A_user_id_answer_that_is_no_number_leaves_the_id_unknown()
        {
            SharedTimeline();
            // A 200 answer whose body is not a number.
            Web.Raw("HTTP/1.1 200 OK\r\nContent-Length: 5\r\nConnection: close\r\n\r\nhello");
            Start.Phone();
            // The user id stays at 0, its value after Clean cleared the settings.
            Assert.True(Web.WaitFor(() => ApplicationSettings.UserID == 0));
        }

        [Fact]
        public void A_server_delete_that_fails_says_so_and_keeps_the_timeline_shared()
        {
            var project = SharedTimeline();
            ApplicationSettings.UserID = 7;
            Web.NoServer();
            var phone = Start.Phone();
            phone.Do("hold lstShared 0 Delete from Server");
            // The failure is reported, and the stored project stays shared.
            Assert.True(Web.WaitFor(() => Start.Output.ToString().Contains("Unable to connect to server, please try again later.")));
            Assert.True(FileManager.LoadProject(project.ID).Shared);
        }
    }
}
