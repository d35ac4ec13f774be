/*
 * Stands in for the store in sandbox mode, using MockIAPLib behind the same interface as IAPStore.
 * The constructor switches the library into mock mode and registers the given listings, so the
 * list must be complete when the store is created. A shared mutex is taken around each library
 * call. Purchases are confirmed by reading back the mock receipt store.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Windows;
using MockIAPLib;

namespace WinPhoneRunnerAppInterop
{
    public class MockIAPStore : IIAPStore
    {
        /// <summary>
        /// Static, so all instances share it, and each constructor replaces it.
        /// </summary>
        private static Mutex m_storeMutex;
        private ListingInformation m_ListingInfo;
        public MockIAPStore(List<ProductListing> _productList)
        {
            m_storeMutex = new Mutex();

            MockIAP.Init();
            MockIAP.RunInMockMode(true);
            // App-level listing data is set before the product listings are added.
            MockIAP.SetListingInformation(1, "en-us", "A description", "1", "SandboxApp");

            foreach(ProductListing listing in _productList)
            {
                // Each listing is registered under its product id.
                MockIAP.AddProductListing(listing.ProductId, listing);
            }
        }

        public async void Load(IAPOperationComplete _complete)
        {
            m_storeMutex.WaitOne();
            m_ListingInfo = await MockIAPLib.CurrentApp.LoadListingInformationAsync();
            m_storeMutex.ReleaseMutex();
            // Unlike IAPStore, there is no failure path: the callback gets true once loading
            // returns.
            _complete(true);
        }

        /// <summary>
        /// There is no listing or in-progress check; each call queues a purchase on the UI
        /// dispatcher and reports true when the request returns.
        /// </summary>
        public void PurchaseProduct(string _id, IAPOperationComplete _complete)
        {
            Deployment.Current.Dispatcher.BeginInvoke( async () =>
                {
                    m_storeMutex.WaitOne();
                    await MockIAPLib.CurrentApp.RequestProductPurchaseAsync(_id, false);
                    m_storeMutex.ReleaseMutex();
                
                    _complete(true);
                });
        }

        public bool ProductPurchased(string _id)
        {
            if(m_ListingInfo != null)
            {
                Dictionary<string, string> receiptList = null;
                m_storeMutex.WaitOne();
                MockReceiptStore store = new MockIAPLib.MockReceiptStore();
                receiptList = store.EnumerateReceipts();
                m_storeMutex.ReleaseMutex();
                // A product counts as purchased when a receipt exists under its id.
                return receiptList.ContainsKey(_id);
            }
            else
            {
                return false;
            }
        }

        public void ConsumeProduct(string _id)
        {
            m_storeMutex.WaitOne();
            try
            {
                MockIAPLib.CurrentApp.ReportProductFulfillment(_id);
            }
            catch(InvalidOperationException _e)
            {
                MainPage.OutputDebug("Product fulfillment failed " + _e.Message);
            }
            m_storeMutex.ReleaseMutex();
        }

        public void SynchroniseProducts(List<IAPProduct> _products)
        {
            m_storeMutex.WaitOne();
            MockIAPLib.LicenseInformation licenses = MockIAPLib.CurrentApp.LicenseInformation;
            foreach(IAPProduct product in _products)
            {
                // m_ListingInfo is read without a check; InappPurchases calls this only from the
                // successful Load callback.
                MockIAPLib.ProductListing listing = m_ListingInfo.ProductListings[product.id];
                if(listing != null)
                {
                    // Same rules as IAPStore: listed products become Available, take their type
                    // from the license, and are delivered when the license is active.
                    product.status = IAPProduct.ProductAvailable;
                    MockIAPLib.ProductLicense license;
                    if(licenses.ProductLicenses.TryGetValue(listing.ProductId, out license))
                    {
                        product.type = license.IsConsumable ? IAPProduct.ProductConsumable : IAPProduct.ProductDurable;
                        if(license.IsActive)
                        {
                            product.DeliverContent();
                        }
                    }
                }
            }
            m_storeMutex.ReleaseMutex();
        }
    }
}
