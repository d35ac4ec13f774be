// Stand-in for the phone's background transfer service (Microsoft.Phone.BackgroundTransfer): it really
// downloads each request's URI into the app's isolated storage at its DownloadLocation, then says Completed
// on the UI thread. As on the phone, a transfer that fails completes too, with no file.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;

namespace Microsoft.Phone.BackgroundTransfer
{
    public enum TransferStatus
    {
        None,
        Transferring,
        Completed,
        Unknown
    }

    public class BackgroundTransferEventArgs : EventArgs
    {
        public BackgroundTransferEventArgs(BackgroundTransferRequest _request)
        {
            Request = _request;
        }

        public BackgroundTransferRequest Request { get; private set; }
    }

    public class BackgroundTransferRequest
    {
        public BackgroundTransferRequest(Uri _requestUri)
        {
            RequestUri = _requestUri;
        }

        public Uri RequestUri { get; private set; }
        public Uri DownloadLocation { get; set; }
        public string Tag { get; set; }
        public TransferStatus TransferStatus { get; internal set; }

        public event EventHandler<BackgroundTransferEventArgs> TransferStatusChanged;

        internal void ChangeStatus(TransferStatus _status)
        {
            TransferStatus = _status;
            if (TransferStatusChanged != null)
            {
                TransferStatusChanged(this, new BackgroundTransferEventArgs(this));
            }
        }
    }

    public static class BackgroundTransferService
    {
        private static HttpClient ms_client = new HttpClient();
        private static List<BackgroundTransferRequest> ms_requests = new List<BackgroundTransferRequest>();

        public static IEnumerable<BackgroundTransferRequest> Requests
        {
            get { lock (ms_requests) { return ms_requests.ToArray(); } }
        }

        /// <summary>
        /// No request is checked here, while the phone's Add throws for a request that was already
        /// added or for a DownloadLocation outside /shared/transfers.
        /// </summary>
        public static void Add(BackgroundTransferRequest _request)
        {
            lock (ms_requests)
            {
                ms_requests.Add(_request);
            }
            _request.TransferStatus = TransferStatus.Transferring;
            Task.Run(async () =>
            {
                try
                {
                    byte[] data = await ms_client.GetByteArrayAsync(_request.RequestUri);
                    using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
                    using (Stream file = storage.CreateFile(_request.DownloadLocation.ToString()))
                    {
                        file.Write(data, 0, data.Length);
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("transfer: " + _request.RequestUri + " failed: " + e.Message);
                }
                Deployment.Current.Dispatcher.BeginInvoke(() => _request.ChangeStatus(TransferStatus.Completed));
            });
        }
    }
}
