/*
 * Talks to the Windows Phone store through CurrentApp for the in-app purchase layer. Load must
 * succeed before the other members act, because each of them checks that listing information has
 * been loaded. Purchases run on the UI dispatcher and report through the supplied callback, and
 * only one can be in progress at a time. SynchroniseProducts marks listed products available,
 * copies their consumable or durable type from the license, and delivers content for active
 * licenses.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Collections.Generic;
using Windows.ApplicationModel.Store;

namespace WinPhoneRunnerAppInterop
{
    class IAPStore : IIAPStore
    {
        /// <summary>
        /// Read on the UI dispatcher by the constructor, so it is null until that queued call has
        /// run.
        /// </summary>
        private LicenseInformation m_licenseInformation;
        private ListingInformation m_ListingInfo;
        /// <summary>
        /// Guards PurchaseProduct against overlapping requests; PurchaseAsync sets it and clears
        /// it.
        /// </summary>
        private bool m_purchaseInProgress;

        public IAPStore()
        {
            System.Windows.Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    m_licenseInformation = Windows.ApplicationModel.Store.CurrentApp.LicenseInformation;
                });
        }

        private void ErrorMessage(string _title, string _error)
        {
            MainPage.OutputDebug(_title + " - " + _error);
        }

        public async void Load(IAPOperationComplete _complete)
        {
            bool success = false;
            try
            {
                m_ListingInfo = await Windows.ApplicationModel.Store.CurrentApp.LoadListingInformationAsync();
                success = true;
            }
            catch(Exception e)
            {
                ErrorMessage("IAP: Load", e.Message);
            }
            finally
            {
                // The callback runs in finally, so it fires once: false if loading throws, true
                // otherwise.
                _complete(success);
            }
        }
        
        async private void PurchaseAsync(string _id, IAPOperationComplete _complete)
        {
            bool success = false;
            try
            {
                m_purchaseInProgress = true;
                // Success only means the request returned without throwing; ownership is checked
                // afterwards through ProductPurchased.
                await Windows.ApplicationModel.Store.CurrentApp.RequestProductPurchaseAsync(_id, false);
                success = true;
            }
            catch(Exception e)
            {
                ErrorMessage("IAP: PurchaseAsync", e.Message);
            }
            finally
            {
                m_purchaseInProgress = false;
                _complete(success);
            }
        }

        public void PurchaseProduct(string _id, IAPOperationComplete _complete)
        {
            // Without loaded listings, or while another purchase runs, the callback gets false at
            // once.
            if(m_ListingInfo != null && !m_purchaseInProgress)
            {
                System.Windows.Deployment.Current.Dispatcher.BeginInvoke( () =>
                    {
                        PurchaseAsync(_id, _complete);
                    });
            }
            else
            {
                _complete(false);
            }
        }

        public void ConsumeProduct(string _id)
        {
            if(m_ListingInfo != null)
            {
                // Reports a consumable as fulfilled to the store so it can be bought again.
                Windows.ApplicationModel.Store.CurrentApp.ReportProductFulfillment(_id);
            }
        }

        public bool ProductPurchased(string _id)
        {
            bool purchased = false;
            try
            {
                if(m_ListingInfo != null)
                {
                    var licenseInfo = m_licenseInformation;
                    // Any exception from these lookups is logged, and the result stays false.
                    var listing = m_ListingInfo.ProductListings[_id];
                    Windows.ApplicationModel.Store.ProductLicense license;
                    // Ownership comes from the IsActive flag of the license for the listed product
                    // id.
                    if(listing != null && licenseInfo.ProductLicenses.TryGetValue(listing.ProductId, out license))
                    {
                        purchased = license.IsActive;
                    }
                }
            }
            catch(Exception e)
            {
                ErrorMessage("IAP: ProductPurchased", e.Message);
            }
            return purchased;
        }

        public void SynchroniseProducts(List<IAPProduct> _products)
        {
            try {
                if(m_ListingInfo != null)
                {
                    var licenseInfo = m_licenseInformation;
                    foreach(IAPProduct product in _products)
                    {
                        // Products whose listing lookup gives null keep their current status.
                        var listing = m_ListingInfo.ProductListings[product.id];
                        if(listing != null)
                        {
                            product.status = IAPProduct.ProductAvailable;
                            Windows.ApplicationModel.Store.ProductLicense license;
                            if(licenseInfo.ProductLicenses.TryGetValue(listing.ProductId, out license))
                            {
                                // The store's license overrides the type read from the product
                                // JSON.
                                product.type = license.IsConsumable ? IAPProduct.ProductConsumable : IAPProduct.ProductDurable;
                                if(license.IsActive)
                                {
                                    // Active licenses trigger delivery, so content that is already
                                    // owned is restored or downloaded when the store loads.
                                    product.DeliverContent();
                                }
                            }
                        }
                    }
                }
            }
            catch(Exception e)
            {
                // An exception ends the loop, so products after the failing one are not
                // synchronised.
                ErrorMessage("IAP: SynchroniseProducts", e.Message);
            }
        }
    }
}
