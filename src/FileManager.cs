using System;
using System.Windows;
using System.Linq;
using System.Net;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.IO.IsolatedStorage;
using System.IO;
using System.Xml.Serialization;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;
using System.Windows.Threading;
using System.Windows.Resources;
using Microsoft.Phone.BackgroundTransfer;
using System.Collections.ObjectModel;
using System.Windows.Media.Imaging;

namespace MyTimeline
{
    public class FileManager
    {
        #region ProjectManagement
        /// <summary>
        /// Creates a new project.
        /// </summary>
        /// <param name="Name">The name of the new project.</param>
        public static string CreateProject(string Name)
        {
            // All paths are relative to the app's isolated store, and every project lives under
            // "projects/<ID>".
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.DirectoryExists("projects"))
                {
                    store.CreateDirectory("projects");
                }
                // The new project replaces App.ViewModel.CurrentProject before anything is
                // written, and the returned ID is read back from there.
                App.ViewModel.CurrentProject = new TimeLineProject();
                App.ViewModel.CurrentProject.ID = Guid.NewGuid().ToString();
                App.ViewModel.CurrentProject.Name = Name;
                // Regenerate the GUID until no folder of that name exists, so a new project can
                // never land in another project's folder.
                while (store.DirectoryExists("projects/" + App.ViewModel.CurrentProject.ID))
                {
                    App.ViewModel.CurrentProject.ID = Guid.NewGuid().ToString();
                }
                
                if (!store.DirectoryExists("projects/" + App.ViewModel.CurrentProject.ID))
                {
                    store.CreateDirectory("projects/" + App.ViewModel.CurrentProject.ID);
                }

                // An icon picked before the project existed was parked in temp by SaveIconToTemp;
                // it is moved, not copied, so the next new project starts without it.
                if (store.FileExists("temp/icon.png"))
                {
                    FileManager.MoveFile("temp/icon.png", "projects/" + App.ViewModel.CurrentProject.ID + "/icon.png");
                    App.ViewModel.CurrentProject.Thumbnail = "projects/" + App.ViewModel.CurrentProject.ID + "/icon.png";
                }
                
            }
            return App.ViewModel.CurrentProject.ID;
        }

        /// <summary>
        /// Save the current project to disk.
        /// </summary>
        /// <returns>False when the project could not be written.</returns>
        public static bool SaveProject(TimeLineProject project)
        {
            try
            {
                string projectPath = "projects/" + project.ID + "/project.xml";
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                {//save
                    // The project is serialized in memory before the old file is touched, so a
                    // serialization error leaves the old file in place.
                    var xmlSerializer = new XmlSerializer(typeof(TimeLineProject));
                    var xml = new MemoryStream();
                    xmlSerializer.Serialize(xml, project);

                    // Delete it if it already exists
                    if (store.FileExists(projectPath))
                    {
                        // The old file is deleted first because the file is then opened with
                        // CreateNew, which fails if the file is already there.
                        store.DeleteFile(projectPath);
                    }

                    // Save project to that file.
                    using (var isfs = store.OpenFile(projectPath, System.IO.FileMode.CreateNew))
                    {
                        xml.WriteTo(isfs);
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                var x = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Zips a project, in preparation for upload.
        /// </summary>
        /// <param name="project">The project to zip.</param>
        public static void ZipProject(TimeLineProject project)
        {
            // Failures are swallowed here too; a partial project.zip can be left behind when a
            // file cannot be read.
            try
            {
                //create .zip project
                string projectPath = "projects/" + project.ID + "/project.zip";
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // The previous zip is removed before the folder is listed, so an old archive
                    // is never packed into the new one.
                    if (store.FileExists(projectPath))
                    {
                        store.DeleteFile(projectPath);
                    }

                    // Only files are listed, so subfolders are not zipped; entry names are bare
                    // file names with no folder prefix.
                    string[] filenames = store.GetFileNames("projects/" + project.ID + "/*");

                    using (var stream = store.CreateFile(projectPath))
                    {
                        using (var output = new ZipOutputStream(stream))
                        {
                            // Level 9 gives the smallest archive for the upload at the cost of CPU
                            // time.
                            output.SetLevel(9); //9 = Best

                            foreach (string filename in filenames)
                            {
                                // Add a new file to the zip
                                var fileEntry = new ZipEntry(filename);
                                output.PutNextEntry(fileEntry);

                                // Copy the contents of a file from the store into a file in the archive
                                using (Stream inputStream = GetFileStream("projects/" + project.ID + "/" + filename))
                                {
                                    // Ensure the stream is at 0
                                    byte[] buffer = inputStream.ReadToEnd();
                                    // ReadToEnd rewinds to position 0 and loads the whole file into
                                    // memory, so a large image is held entirely in RAM while it is
                                    // written.
                                    output.Write(buffer, 0, buffer.Length);
                                }
                            }
                            // Finish writes the zip central directory; without it the archive
                            // cannot be opened.
                            output.Finish();
                            output.Close();
                        }
                        stream.Close();
                    }
                }
            }
            catch (Exception e)
            {
                var x = e.Message;
            }
        }


        /// <summary>
        /// Returns null when project.xml is missing or cannot be deserialized, and callers must
        /// check for that.
        /// </summary>
        public static TimeLineProject LoadProject(string ID)
        {
            string projectPath = "projects/" + ID + "/project.xml";
            TimeLineProject data = null;
            try
            {
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // A project folder without project.xml counts as no project.
                    if (!store.FileExists(projectPath))
                        return null;

                    // Load project from that file.
                    using (var isfs = store.OpenFile(projectPath, FileMode.Open))
                    {
                        var xmlSerializer = new XmlSerializer(typeof(TimeLineProject));
                        data = (TimeLineProject)xmlSerializer.Deserialize(isfs);
                    }

                }
            }
            catch (Exception e)
            {
                var x = e.Message;
            }
            return data;
        }

        public static void DeleteProject(string ID)
        {
            // Local files go first and synchronously; the server delete is then started and never
            // waited on or checked.
            string projectPath = "projects/" + ID;
            DeleteDirectory(projectPath);
            //delete from the server as well
            Thread t = new Thread(new ParameterizedThreadStart(DeleteFromServer));
            t.Start(ID);
        }

        private static void DeleteFromServer(object id)
        {
            HttpWebRequest request = WebRequest.Create(new Uri("http://www.timeline-cloud.example/timeline")) as HttpWebRequest;
            // The server identifies the owner by the uid header and the project by the pid header.
            request.Headers["uid"] = App.GenerateID();
            request.Headers["pid"] = (string)id;
            request.Method = "DELETE";
            // The response is ignored, so a failed server delete goes unnoticed and the local copy
            // is already gone.
            request.BeginGetResponse(HttpWebRequestButton_Callback, request);
        }

        // This method retrieves the response from the web server.
        //Don't Need the Response
        private static void HttpWebRequestButton_Callback(IAsyncResult r)
        {
        }

        /// <summary>
        /// Each folder name under "projects" is taken as a project ID; folders that fail to load
        /// are skipped, so an empty collection is returned when there is nothing readable.
        /// </summary>
        public static ObservableCollection<TimeLineProject> LoadAllProjects()
        {
            string rootDirectory = "projects/";
            ObservableCollection<TimeLineProject> data = new ObservableCollection<TimeLineProject>();
            try
            {
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (!store.DirectoryExists(rootDirectory))
                        return data;

                    // Load all projects.
                    var filenames = store.GetDirectoryNames(rootDirectory + "*");

                    foreach (var filename in filenames)
                    {
                        var project = FileManager.LoadProject(filename);
                        if (project != null) 
                            data.Add(project);
                    }
                }
            }
            catch (Exception e)
            {
                var x = e.Message;
            }
            return data;
        }

        public static ObservableCollection<TimeLineProject> LoadSharedProjects()
        {
            string rootDirectory = "projects/";
            ObservableCollection<TimeLineProject> data = new ObservableCollection<TimeLineProject>();
            try
            {
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (!store.DirectoryExists(rootDirectory))
                        return data;

                    // Load all shared projects.
                    var filenames = store.GetDirectoryNames(rootDirectory + "*");

                    foreach (var filename in filenames)
                    {
                        var project = FileManager.LoadProject(filename);
                        // Only projects flagged Shared are listed.
                        if (project != null && project.Shared) 
                            data.Add(project);
                    }
                }
            }
            catch (Exception e)
            {
                var x = e.Message;
            }
            // Only projects with a non-blank Status have their status refreshed from the
            // background transfer queue; the others keep what was saved.
            var projectsWithStatus = from x in data
                     where x.Status != null && !string.IsNullOrWhiteSpace(x.Status)
                        select x;

            foreach (var item in projectsWithStatus)
            {
                foreach (var request in BackgroundTransferService.Requests)
                {
                    // A transfer request is matched to a project by its Tag, compared
                    // case-insensitively against the project ID.
                    if (item.ID.Equals(request.Tag.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        // A transfer error takes precedence over the transfer status, so a failed
                        // upload shows the retry message whatever state it ended in.
                        if (request.TransferError != null)
                        {
                            item.Status = "Error uploading file, check your connection and try again";
                        }
                        else
                        {
                            // A later matching request overwrites an earlier one, so with several
                            // requests for one project the last one listed wins.
                            item.Status = request.TransferStatus.ToString();
                        }
                    }
                }
            }
            return data;
        }


        #endregion

        #region Utility

        /// <summary>
        /// Save a file to temp to be transfered to the project folder when one is created.
        /// </summary>
        /// <param name="file">The stream containing the image.</param>
        public static void SaveIconToTemp(Stream file)
        {
            // Only one pending icon exists at a time: any earlier temp icon is replaced.
            try
            {
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (!store.DirectoryExists("temp"))
                    {
                        store.CreateDirectory("temp");
                    }
                    if (store.FileExists("temp/icon.png"))
                    {
                        store.DeleteFile("temp/icon.png");
                    }
                    var stream = store.OpenFile("temp/icon.png", FileMode.CreateNew);
                    // The source stream is read from position 0 regardless of where it was, and is
                    // closed here, so the caller must not reuse it.
                    byte[] buffer = file.ReadToEnd();

                    // Write the bytes to the stream.
                    stream.Write(buffer, 0, buffer.Length);
                    file.Close();
                    stream.Close();
                }
            }
            catch
            {
                //couldn't save, do nothing
            }
        }

        /// <summary>
        /// Deletes all files in a directory, and the directory itself
        /// </summary>
        /// <param name="directory">The directory to delete</param>
        public static void DeleteDirectory(string directory)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                    // Only the files directly inside are deleted; if a subfolder exists,
                    // DeleteDirectory will throw because the folder is not empty.
                    if (store.DirectoryExists(directory))
                    {
                        //get a list of the files in the directory, and delete them one by one
                        string[] filelist = store.GetFileNames(directory + "/*");
                        foreach (var file in filelist)
                        {
                            store.DeleteFile(directory + "/" + file);
                        }
                        //delete the directory, it should be empty
                        store.DeleteDirectory(directory);
                    }
                }
        }
        

        /// <summary>
        /// Save a file, resized to have the number of pixels passed in set to 200.
        /// </summary>
        /// <param name="filename">The filename of the new image.</param>
        /// <param name="file">The stream containing the image.</param>
        /// <param name="squares">The size of the pixel to resize to, should be 200</param>
        public static void SaveAndResize(string filename, Stream file, int squares)
        {
            // Writes the original, decodes it, saves a scaled JPEG beside it as "_1_<name>", then
            // replaces the original with that copy.
            try
            {
                // Save the file as an isolated storage file
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // CreateNew means this throws if filename already exists, and the catch then
                    // leaves nothing changed.
                    var stream = store.OpenFile(filename, FileMode.CreateNew);
                    // Convert the Stream in to a byte array
                    byte[] buffer = file.ReadToEnd();

                    // Write the bytes to the stream.
                    stream.Write(buffer, 0, buffer.Length);
                    file.Close();
                    stream.Close();

                    // Read the file back from isolated storage so we can create a new bitmap image from it.
                    BitmapImage bitmapImage = new BitmapImage();
                    using (var filestream = store.OpenFile(filename, FileMode.Open))
                    {
                        // Make sure the file isn't 0
                        if (filestream.Length != 0)
                        {
                            // A zero-length file leaves the BitmapImage without a source, and
                            // creating the WriteableBitmap then fails into the catch.
                            bitmapImage.SetSource(filestream);
                        }
                    }

                    // Turn the BitmapImage object in to a Bitmap so that we can perform
                    // operations on it.
                    var bmp = new WriteableBitmap(bitmapImage);

                    // Store the width and height of the original image so we don't have to
                    // read it again later.
                    int height = bitmapImage.PixelHeight;
                    int width = bitmapImage.PixelWidth;

                    // The temporary copy sits in the same folder as the target so the final
                    // MoveFile only renames it.
                    using (var resizedStream = new IsolatedStorageFileStream(System.IO.Path.GetDirectoryName(filename) + "/_1_" + System.IO.Path.GetFileName(filename), FileMode.CreateNew, store))
                    {
                        // Save the resized image to a temporary file with a quality of 100.

                        //200 pixels ~ 1 square
                        //x2 to save a little memory
                        squares = squares * 2;

                        double max_width = 200 * squares;
                        double max_height = 200 * squares;

                        double hRatio = 1, vRatio = 1;
                        double minRatio = 0;

                        // Height is checked against the width bound and width against the height
                        // bound; both bounds are equal, so the result is the same.
                        if (height > max_width)
                        {
                            vRatio = (max_width / height);
                        }

                        if (width > max_height)
                        {
                            hRatio = (max_height / width);
                        }

                        // The smaller ratio keeps the aspect ratio; an image within the bound
                        // stays at ratio 1 and is not enlarged. For example 1000x500 with a bound
                        // of 400 gives 0.4, so 400x200.
                        minRatio = Math.Min(vRatio, hRatio);

                        var newWidth = Convert.ToInt32(width * minRatio);
                        var newHeight = Convert.ToInt32(height * minRatio);

                        // The output is always JPEG at quality 100, even when the file name ends
                        // in .png.
                        bmp.SaveJpeg(resizedStream, newWidth, newHeight, 0, 100);
                        resizedStream.Close();
                    }
                }
                // The original is removed before the move, because MoveFile does not overwrite an
                // existing destination.
                DeleteFile(filename);
                MoveFile(System.IO.Path.GetDirectoryName(filename) + "/_1_" + System.IO.Path.GetFileName(filename), filename);
            }
            catch (Exception e)
            {
                var x = e.Message;
            }
        }

        /// <summary>
        /// Deletes the file and resized version of it if it exists.
        /// </summary>
        /// <param name="file">The file to delete.</param>
        public static void DeleteFile(string file)
        {
            try
            {
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (!store.FileExists(file))
                        return;


                    // The paired "__<name>" file is removed too; its prefix differs from the "_1_"
                    // prefix SaveAndResize uses.
                    store.DeleteFile(file);
                    string resizedFile = System.IO.Path.GetDirectoryName(file) + "/__" + System.IO.Path.GetFileName(file);

                    if (store.FileExists(resizedFile))
                    {
                        store.DeleteFile(resizedFile);
                    }
                }
            }
            catch (Exception e)
            {
                var x = e.Message;
            }
        }

        /// <summary>
        /// Move a file from one location to another.
        /// </summary>
        /// <param name="source">The file to move.</param>
        /// <param name="dest">The new filepath.</param>
        public static void MoveFile(string source, string dest)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // A missing source is a silent no-op; an existing destination makes MoveFile
                // throw.
                if (!store.FileExists(source))
                    return;

                store.MoveFile(source, dest);
            }
        }

        /// <summary>
        /// Gets an image from an isolated storage location, returns null if the image doesn't exist.
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static BitmapImage GetImageFile(string file)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(file))
                    return null;

                BitmapImage image = new BitmapImage();
                using (var filestream = store.OpenFile(file, FileMode.Open))
                {
                    // An empty file is treated like a missing one, because SetSource would fail on
                    // it.
                    if (filestream.Length == 0)
                        return null;

                    image.SetSource(filestream);
                }
                return image;
            }
        }

        /// <summary>
        /// Gets the Stream for a file in iso local storage.
        /// </summary>
        /// <param name="file">The file to read.</param>
        /// <returns>A stream of the data in the file, or null if it couldn't be found.</returns>
        public static Stream GetFileStream(string file)
        {
            // The returned stream stays open after the store is disposed; the caller must close
            // it.
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(file))
                    return null;

                return store.OpenFile(file, FileMode.Open);

            }
        }

        /// <summary>
        /// Combine two directory or filenames to make a proper path.
        /// </summary>
        /// <param name="path1">The first path.</param>
        /// <param name="path2">The second path.</param>
        /// <returns></returns>
        public static string Combine(string path1, string path2)
        {
            string path = System.IO.Path.Combine(path1, path2);
            // Combining two empty parts with the separator yields "/", which is turned into ""
            // meaning the store root.
            if (path == "/")
                path = "";

            return path;
        }

        /// <summary>
        /// Deletes all files in the 'shared/transfers' folder.
        /// </summary>
        public static void CleanUpUploadFolder()
        {
            // Each delete is tried separately, so a locked file does not stop the rest from being
            // removed.
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                string[] files = store.GetFileNames("shared/transfers/*");
                foreach (var file in files)
                {
                    try
                    {
                        store.DeleteFile("shared/transfers/" + file);
                    }
                    catch
                    {
                        //can't delete, ignore
                    }
                }
            }
        }

        /// <summary>
        /// Only the waiting states get readable text; every other status is shown by its enum name.
        /// </summary>
        public static string DownloadMessage(TransferStatus status)
        {
            switch (status)
            {
                case TransferStatus.WaitingForExternalPower:
                    return "Waiting for external power";
                case TransferStatus.WaitingForExternalPowerDueToBatterySaverMode:
                    return "Waiting for external power due to battery saver mode";
                case TransferStatus.WaitingForNonVoiceBlockingNetwork:
                    return "Waiting for network availability";
                case TransferStatus.WaitingForWiFi:
                    return "Waiting for WiFi";
                default:
                    return status.ToString();
            }            
        }

        #endregion
    }
}
