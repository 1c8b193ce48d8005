// Stand-in of the phone platform: background transfers (Microsoft.Phone.BackgroundTransfer).
// An added upload is POSTed for real on another thread, through the process's proxy setting.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.Phone.BackgroundTransfer
{
    public enum TransferStatus
    {
        None, Transferring, Waiting, WaitingForWiFi, WaitingForExternalPower,
        WaitingForExternalPowerDueToBatterySaverMode, WaitingForNonVoiceBlockingNetwork, Paused, Completed, Unknown
    }

    public enum TransferPreferences { None, AllowCellular, AllowBattery, AllowCellularAndBattery }

    public class BackgroundTransferEventArgs : EventArgs
    {
        public BackgroundTransferEventArgs(BackgroundTransferRequest request) { Request = request; }
        public BackgroundTransferRequest Request { get; private set; }
    }

    public sealed class BackgroundTransferRequest : IDisposable
    {
        internal readonly CancellationTokenSource Cancel = new CancellationTokenSource();

        public BackgroundTransferRequest(Uri requestUri) { RequestUri = requestUri; }

        public Uri RequestUri { get; private set; }
        public string Method { get; set; } = "GET";
        public Uri UploadLocation { get; set; }
        public IDictionary<string, string> Headers { get; } = new Dictionary<string, string>();
        public string Tag { get; set; }
        /// <summary>
        /// This stub ignores TransferPreferences and starts sending at once. The phone, with None,
        /// holds an upload until Wi-Fi and external power are there, reporting the WaitingForWiFi
        /// and WaitingForExternalPower states.
        /// </summary>
        public TransferPreferences TransferPreferences { get; set; }
        public TransferStatus TransferStatus { get; private set; }
        public Exception TransferError { get; private set; }
        public event EventHandler<BackgroundTransferEventArgs> TransferStatusChanged;

        internal void SetStatus(TransferStatus status, Exception error)
        {
            TransferError = error;
            TransferStatus = status;
            var handler = TransferStatusChanged;
            if (handler != null) handler(this, new BackgroundTransferEventArgs(this));
        }

        public void Dispose() { }
    }

    public static class BackgroundTransferService
    {
        private static readonly List<BackgroundTransferRequest> requests = new List<BackgroundTransferRequest>();

        /// <summary>A new snapshot each time; a completed request stays until it is removed.</summary>
        public static IEnumerable<BackgroundTransferRequest> Requests { get { lock (requests) return requests.ToList(); } }

        public static void Add(BackgroundTransferRequest request)
        {
            if (request.UploadLocation == null || !request.UploadLocation.OriginalString.TrimStart('/').StartsWith("shared/transfers/"))
                throw new InvalidOperationException("Uploads must be in shared/transfers.");
            lock (requests) requests.Add(request);
            request.SetStatus(TransferStatus.Waiting, null);
            // The file is read before Add returns, as the phone holds a queued upload's file: the
            // app may then clear shared/transfers. The sending goes on in the background.
            _ = Upload(request);
        }

        public static void Remove(BackgroundTransferRequest request)
        {
            lock (requests) requests.Remove(request);
            request.Cancel.Cancel();
        }

        private static async Task Upload(BackgroundTransferRequest request)
        {
            try
            {
                byte[] body;
                using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                using (var file = store.OpenFile(request.UploadLocation.OriginalString, FileMode.Open))
                using (var memory = new MemoryStream())
                {
                    file.CopyTo(memory);
                    body = memory.ToArray();
                }
                request.SetStatus(TransferStatus.Transferring, null);
                using (var client = new HttpClient(new HttpClientHandler { Proxy = WebRequest.DefaultWebProxy, UseProxy = WebRequest.DefaultWebProxy != null }))
                {
                    var message = new HttpRequestMessage(new HttpMethod(request.Method), request.RequestUri) { Content = new ByteArrayContent(body) };
                    foreach (var header in request.Headers) message.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    var response = await client.SendAsync(message, request.Cancel.Token);
                    response.EnsureSuccessStatusCode();
                }
                request.SetStatus(TransferStatus.Completed, null);
            }
            catch (OperationCanceledException) when (request.Cancel.IsCancellationRequested)
            {
            }
            catch (Exception e)
            {
                request.SetStatus(TransferStatus.Completed, e);
            }
        }
    }
}
