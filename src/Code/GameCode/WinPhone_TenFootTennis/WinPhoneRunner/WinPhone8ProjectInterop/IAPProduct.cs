/*
 * Describes one in-app purchase product, reads and writes it as JSON through its data-contract
 * members, and tracks its purchase state for the game. Every assignment to status notifies the
 * Direct3D background with the product's index. Download flags and the JSON list of unpacked files
 * are kept in the phone application's state dictionary, under SHA1-derived keys built from the
 * product id. DeliverContent either marks the product purchased at once or starts a background
 * transfer of content_url. DownloadStatusChange later expands the downloaded file into local_path
 * and records the result.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Phone.BackgroundTransfer;
using Microsoft.Xna.Framework.Media;
using System.Runtime.Serialization;
using System.IO;
using System.Security.Cryptography;
using Microsoft.Phone.Shell;

namespace WinPhoneRunnerAppInterop
{
    [DataContract]
    public class IAPProduct
    {
        /// <summary>
        /// Status values assigned through the status property; the store classes and the download
        /// handlers move a product between them.
        /// </summary>
        public const string ProductUnavailable = "Unavailable";
        public const string ProductAvailable = "Available";
        public const string ProductDownloading = "Downloading";
        public const string ProductPurchased = "Purchased";
        public const string ProductFailed = "Failed";

        /// <summary>
        /// Values for type; GetProductType compares against ProductConsumable ignoring case and
        /// treats anything else, including null, as durable.
        /// </summary>
        public const string ProductConsumable = "Consumable";
        public const string ProductDurable = "Durable";

        /// <summary>
        /// Backing field for status, starting as Unavailable; this initial value is set directly,
        /// so it raises no IAPEvent.
        /// </summary>
        string mStatus = ProductUnavailable;

        [DataMember]
        public string id { get; set; }
        [DataMember]
        public string title { get; set; }
        [DataMember]
        public string description { get; set; }
        [DataMember]
        public string price { get; set; }
        [DataMember]
        public string type { get; set; }
        /// <summary>
        /// Remote file that DeliverContent downloads; its file name also names the download target
        /// and the transfer tag.
        /// </summary>
        [DataMember]
        public string content_url { get; set; }
        /// <summary>
        /// Folder passed to ExpandCompressedFile as the unpack destination; when it is null,
        /// DeliverContent skips downloading and marks the product purchased.
        /// </summary>
        [DataMember]
        public string local_path { get; set; }

        public string status
        {
            get { return mStatus; }
            set
            {
                mStatus = value;
                // Each set, even to the same value, reports this product's index to the background
                // component so the game can react to the change.
                MainPage.GetD3DBackground().IAPEvent(index);
            }
        }
        
        /// <summary>
        /// Position in InappPurchases.Products, assigned by AddProductJSON; it is the number
        /// reported with each status change.
        /// </summary>
        public int index { get; set; }

        // storing IAP CODE ON PHONE **************************************************************************************
        string EncodeKey(string _key)
        {
            // Writes the key through a StreamWriter, hashes the written bytes with SHA1 and turns
            // the 20 hash bytes into a string with UTF8 so it can serve as a dictionary key; the
            // same input always gives the same key.
            MemoryStream stream = new MemoryStream();
            StreamWriter writer = new StreamWriter(stream);
            writer.Write(_key);
            writer.Flush();
            // ComputeHash reads from the current position, so without rewinding after the write it
            // would hash nothing.
            stream.Position = 0;
            SHA1Managed sha = new SHA1Managed();
            byte[] hash = sha.ComputeHash(stream);
            return Encoding.UTF8.GetString(hash, 0, hash.Length);
        }

        string GetDownloadedKey()
        {
            // The two different suffixes keep the downloaded-flag key and the file-list key apart
            // for the same id.
            string key = id + "_RisingWest_Justified";
            return EncodeKey(key);
        }

        string GetFilesDownloadedKey()
        {
            string key = id + "_DeGarmo_Mission";
            return EncodeKey(key);
        }

        public Windows.ApplicationModel.Store.ProductType GetProductType()
        {
            Windows.ApplicationModel.Store.ProductType prodType = Windows.ApplicationModel.Store.ProductType.Durable;
            // Case-insensitive match, so "consumable" and "CONSUMABLE" both give Consumable.
            if(type != null && type.ToLower().Equals(ProductConsumable.ToLower()))
            {
                prodType = Windows.ApplicationModel.Store.ProductType.Consumable;
            }
            return prodType;
        }

        public void SetDownloaded(bool _value)
        {
            // Add-or-replace keeps a single entry per key in the current PhoneApplicationService
            // state.
            IDictionary<string, object> settings = PhoneApplicationService.Current.State;
            string dlKey = GetDownloadedKey();
            if (!settings.ContainsKey(dlKey))
            {
                settings.Add(dlKey, _value);
            }
            else
            {
                settings[dlKey] = _value;
            }
        }
        
        public bool IsDownloaded()
        {
            IDictionary<string, object> settings = PhoneApplicationService.Current.State;
            string dlKey = GetDownloadedKey();
            // A missing key counts as not downloaded; a present key is cast to bool, so it must
            // hold the bool that SetDownloaded writes.
            return settings.ContainsKey(dlKey) && (bool)settings[dlKey];
        }

        public void SetDownloadedFiles(string _filesJSON)
        {
            IDictionary<string, object> settings = PhoneApplicationService.Current.State;
            string dlKey = GetFilesDownloadedKey();
            if (!settings.ContainsKey(dlKey))
            {
                settings.Add(dlKey, _filesJSON);
            }
            else
            {
                settings[dlKey] = _filesJSON;
            }
        }
        
        public string GetDownloadedFiles()
        {
            IDictionary<string, object> settings = PhoneApplicationService.Current.State;
            string dlKey = GetFilesDownloadedKey();
            if (settings.ContainsKey(dlKey))
            {
                return (string)settings[dlKey];
            }
            
            // With nothing recorded, an empty files array in JSON is returned instead of null.
            return "{\"files\":[]}";
        }
        // **************************************************************************************** CODE END


        public void DeliverContent()
        {
            // Only content that is not yet downloaded and has both a URL and a local path is
            // fetched; everything else, including a product with no content, is marked purchased
            // and downloaded immediately.
            if (!IsDownloaded() && content_url!=null && local_path!=null)
            {
                // Set before the transfer starts; if the request throws, the message is only
                // written to the console and the status stays Downloading.
                status = ProductDownloading;
                try
                {
                    Uri uri = new Uri(content_url);
                    // An existing transfer for the same URI is reused rather than queued again.
                    if(CheckPriorActivity(uri))
                    {
                        return;
                    }
                    // Request new transfer
                    string targetFolder = "shared/transfers/";
                    CreateDownloadFolder(targetFolder);
                    // The target is shared/transfers/ plus the URL's last segment, e.g. a
                    // content_url ending in /packs/court.zip becomes shared/transfers/court.zip.
                    Uri downloadUri = new Uri(targetFolder + Path.GetFileName(content_url), UriKind.RelativeOrAbsolute);
                    BackgroundTransferRequest transferRequest = new BackgroundTransferRequest(uri);
                    transferRequest.DownloadLocation = downloadUri;
                    transferRequest.Tag = Path.GetFileName(content_url);
                    // Subscribing before Add makes sure status events for this request reach
                    // DownloadStatusChange.
                    transferRequest.TransferStatusChanged += new EventHandler<BackgroundTransferEventArgs>(DownloadStatusChange);
                    BackgroundTransferService.Add(transferRequest);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
            }
            else
            {
                status = ProductPurchased;
                SetDownloaded(true);
            }
        }

        private bool CheckPriorActivity(Uri _uri)
        {
        
            // Scans queued transfers for one with the same URI. A completed one is handled at once
            // through DownloadStatusChange, and an unfinished one gets the handler attached.
            // Either way, true tells DeliverContent not to add another request.
            IEnumerable<BackgroundTransferRequest> requests = BackgroundTransferService.Requests;
            foreach( BackgroundTransferRequest request in requests)
            {
                if( request.RequestUri == _uri)
                {
                    if( request.TransferStatus == TransferStatus.Completed)
                    {
                        // Completed already
                        DownloadStatusChange(request, new BackgroundTransferEventArgs(request));
                    }
                    else
                    {
                        // In-progress
                        request.TransferStatusChanged += new EventHandler<BackgroundTransferEventArgs>(DownloadStatusChange);
                    }
                    return true;
                }
            }
            return false;
        }

        private void CreateDownloadFolder(string _targetFolder)
        {
            // The folder is created in the app's isolated storage if absent, so the download
            // location exists before the request is added.
            using(System.IO.IsolatedStorage.IsolatedStorageFile storage = System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForApplication())
            {
                if(!storage.DirectoryExists(_targetFolder))
                {
                    storage.CreateDirectory(_targetFolder);
                }
            }
        }

        public void DownloadStatusChange( object sender, BackgroundTransferEventArgs transferEventArgs )
        {
            // sender is cast, so the handler must be called with the transfer request as sender,
            // as both callers here do.
            BackgroundTransferRequest downloadRequest = (BackgroundTransferRequest)sender;
            switch (transferEventArgs.Request.TransferStatus)
            {
                case TransferStatus.Completed:
                    // IF file exists...
                    {
                        System.IO.IsolatedStorage.IsolatedStorageFile storage = System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForApplication();
                        // DownloadLocation is the relative path built in DeliverContent and is
                        // looked up in isolated storage.
                        string path = downloadRequest.DownloadLocation.ToString();
                        if(storage.FileExists(path))
                        {
                            // The stream is opened only to read its Name, which is then passed to
                            // ExpandCompressedFile.
                            System.IO.IsolatedStorage.IsolatedStorageFileStream fileStream = new System.IO.IsolatedStorage.IsolatedStorageFileStream(path, System.IO.FileMode.Open, storage);
                            string filename = fileStream.Name;
                            fileStream.Close();
                            fileStream = null;

                            WinPhoneRunnerAppComponent.Direct3DBackground bc = MainPage.GetD3DBackground();
                            // The background component unpacks the file into local_path and
                            // returns JSON describing the extracted files; it is stored so
                            // GetDownloadedFiles can return it later.
                            string zipedJSONContent = bc.ExpandCompressedFile(filename, local_path);

                            SetDownloadedFiles(zipedJSONContent);

                            SetDownloaded(true);

                            // Status is changed last, so the IAPEvent fires after the downloaded
                            // flag and file list are in place.
                            status = ProductPurchased;
                        }
                        else
                        {
                            // Downloaded file is missing
                            status = ProductFailed;
                        }
                    }
                    break;

                // Unknown marks failure; other transfer states leave status as Downloading.
                case TransferStatus.Unknown:
                    status = ProductFailed;
                    break;

                default:
                    break;
            }
        }
    }
}
