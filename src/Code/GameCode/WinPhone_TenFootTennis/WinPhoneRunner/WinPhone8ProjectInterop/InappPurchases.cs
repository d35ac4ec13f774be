//
// CLASS: InappPurchases - Used to interface with the windows phone 8 IAP API
//

using System;
using System.Text;
using System.Collections.Generic;
using System.Runtime.Serialization.Json;
using System.IO;
using MockIAPLib;
namespace WinPhoneRunnerAppInterop
{
    using Windows.ApplicationModel.Store;
    
    /// <summary>
    /// Exposes one shared AppResources instance through an instance property, so every
    /// LocalizedStrings object returns the same resources.
    /// </summary>
    public class LocalizedStrings
    {
        private static WinPhoneRunnerAppInterop.Resources.AppResources _localizedResources = new WinPhoneRunnerAppInterop.Resources.AppResources();

        public WinPhoneRunnerAppInterop.Resources.AppResources LocalizedResources 
        { 
            get { return _localizedResources; } 
        }
    }
    
    public class InappPurchases
    {
        /// <summary>
        /// Values of StoreStatus, which the game reads after each IAPEvent with index -1.
        /// </summary>
        public const string StoreUninialised = "Not Enabled";
        public const string StoreUnavailable = "Not Available";
        public const string StoreLoading     = "Loading";
        public const string StoreAvailable   = "Available";
        public const string StoreProcessingOrder = "Processing Order";

        /// <summary>
        /// Mock listings built from each added product; they are read only when the sandbox store
        /// is created in LoadStore, so products must be added before the first LoadStore call.
        /// </summary>
        List<MockIAPLib.ProductListing> m_mockIAPListings = new List<MockIAPLib.ProductListing>();

        private string m_storeStatus = StoreUninialised;
        public string StoreStatus 
        { 
            get { return m_storeStatus; } 
            private set 
            { 
                m_storeStatus = value; 
                // Index -1 tells the background component that the store state changed rather than
                // a product.
                MainPage.GetD3DBackground().IAPEvent(-1);
            }
        }
        /// <summary>
        /// Products in the order they were added; a product's list position equals its index field
        /// and is the _listIndex used by the public methods.
        /// </summary>
        List<IAPProduct> m_productData = new List<IAPProduct>();
        public List<IAPProduct> Products
        { 
            get { return m_productData; } 
            private set { m_productData = value; }
        }
        private IIAPStore Store
        {
            get;
            set;
        }
        private bool Sandbox
        {
            get;
            set;
        }
        public InappPurchases(bool _sandbox)
        {
            Sandbox = _sandbox;
        }

        /// <summary>
        /// Parses one product from JSON, appends it, and records a matching mock listing. If
        /// parsing fails, the exception is swallowed and neither list gets an entry.
        /// </summary>
        public void AddProductJSON(string _productJSON)
        {
            IAPProduct newProduct = null;
            try
            {
                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(IAPProduct));
                MemoryStream stream1 = new MemoryStream(Encoding.UTF8.GetBytes(_productJSON));
                newProduct = ser.ReadObject(stream1) as IAPProduct;
                newProduct.status = IAPProduct.ProductUnavailable;
                // The index equals the list position the product is about to take, e.g. 0 for the
                // first product and 2 for the third.
                newProduct.index = Products.Count;
                Products.Add(newProduct);
            }
            catch(Exception)
            {
                return;
            }
            // Listing Information
            MockIAPLib.ProductListing mockProductListing = new MockIAPLib.ProductListing
            { 
                Name = newProduct.title,
                ProductId = newProduct.id,
                ProductType = newProduct.GetProductType(),
                Description = newProduct.description,
                FormattedPrice = newProduct.price,
                Tag = string.Empty
            };
            m_mockIAPListings.Add(mockProductListing);
        }

        public void LoadStore()
        {
            // Loading runs when no store exists yet or the last load failed, so a retry reuses the
            // same store object.
            if(Store == null || StoreStatus == StoreUnavailable)
            {
                StoreStatus = StoreLoading;
                if(Store == null)
                {
                    if(Sandbox)
                    {
                        // The sandbox store registers only the mock listings collected up to this
                        // point.
                        Store = new MockIAPStore(m_mockIAPListings);
                    }
                    else
                    {
                        Store = new IAPStore();
                    }
                }

                // IAP - Tell Store to Load
                Store.Load( (bool success) =>
                    {
                        if(success)
                        {
                            Store.SynchroniseProducts(Products);
                            StoreStatus = StoreAvailable;
                        }
                        else
                        {
                            StoreStatus = StoreUnavailable;
                        }
                    });
            }
        }

        public void ProductAcquire(int _listIndex)
        {
            // The previous store status is saved and restored when the purchase callback runs or
            // when the index is out of range.
            string lastStatus = StoreStatus;
            StoreStatus = StoreProcessingOrder;

            if(_listIndex>=0 && _listIndex<Products.Count)
            {
                IAPProduct product = Products[_listIndex];

                // The purchase result is ignored; ownership is rechecked through the store, so a
                // product that is already owned is also delivered.
                Store.PurchaseProduct(product.id, (bool success)=>
                    {
                        if(Store.ProductPurchased(product.id))
                        {
                            product.DeliverContent();
                        }
                        StoreStatus = lastStatus;
                    });
            }
            else
            {
                StoreStatus = lastStatus;
            }
        }

        public void ProductConsume(int _listIndex)
        {
            if(_listIndex>=0 && _listIndex<Products.Count)
            {
                Store.ConsumeProduct(Products[_listIndex].id);
                // We'll mark it as availble - we need to refresh
                Products[_listIndex].status = InappPurchases.StoreAvailable;
                // A Consumable is no longer downloaded (whats the point!)
                Products[_listIndex].SetDownloaded(false);
            }
        }

        public bool ProductPurchased(int _listIndex)
        {
            // Out-of-range indexes give false without touching the store.
            return (_listIndex>=0 && _listIndex<Products.Count) && Store.ProductPurchased(Products[_listIndex].id);
        }

        public bool ProductDownloaded(int _listIndex)
        {
            return (_listIndex>=0 && _listIndex<Products.Count) && Products[_listIndex].IsDownloaded();
        }

        public string ProductDetails(int _listIndex)
        {
            // Serialize Product	------------------------------------------
            if(_listIndex>=0 && _listIndex<Products.Count)
            {
                // Only the data-contract members are written, so status and index are absent from
                // the JSON.
                DataContractJsonSerializer s = new DataContractJsonSerializer(typeof(IAPProduct));
                MemoryStream ms = new MemoryStream();
                s.WriteObject(ms, Products[_listIndex]);
                byte[] json = ms.ToArray();
                return Encoding.UTF8.GetString(json, 0, json.Length);
            }
            // An out-of-range index gives an empty string rather than JSON.
            return string.Empty;
        }

        public string ProductFiles(int _listIndex)
        {
            // return downloaded files in JSON format
            if(_listIndex>=0 && _listIndex<Products.Count)
            {
                return Products[_listIndex].GetDownloadedFiles();
            }
            return string.Empty;
        }
    }
}
