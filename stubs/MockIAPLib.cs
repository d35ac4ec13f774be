// Stand-in for MockIAPLib, the sandbox store library: it keeps the listings, receipts and licences for real.
// A purchase is left unpaid unless a test's own ApprovePurchase call approves it first, as the user would.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MockIAPLib
{
    public class ProductListing
    {
        public string Name { get; set; }
        public string ProductId { get; set; }
        public Windows.ApplicationModel.Store.ProductType ProductType { get; set; }
        public string Description { get; set; }
        public string FormattedPrice { get; set; }
        public string Tag { get; set; }
    }

    public class ListingInformation
    {
        public Dictionary<string, ProductListing> ProductListings { get; } = new Dictionary<string, ProductListing>();
    }

    public class ProductLicense
    {
        public bool IsActive { get; set; }
        public bool IsConsumable { get; set; }
    }

    public class LicenseInformation
    {
        public Dictionary<string, ProductLicense> ProductLicenses { get; } = new Dictionary<string, ProductLicense>();
    }

    public static class MockIAP
    {
        internal static object ms_lock = new object();
        internal static ListingInformation ms_listing = new ListingInformation();
        internal static LicenseInformation ms_licenses = new LicenseInformation();
        internal static Dictionary<string, string> ms_receipts = new Dictionary<string, string>();
        internal static HashSet<string> ms_approved = new HashSet<string>();

        public static void Init()
        {
            lock (ms_lock)
            {
                ms_listing = new ListingInformation();
                ms_licenses = new LicenseInformation();
                ms_receipts.Clear();
                ms_approved.Clear();
            }
        }

        // this stand-in has no live store behind it: it always runs in mock mode
        public static void RunInMockMode(bool _mockMode)
        {
        }

        /// <summary>
        /// All five arguments are ignored, and only the product listings are emptied, so
        /// AddProductListing must come after this call; MockIAPLib keeps these values as the app's
        /// own listing details.
        /// </summary>
        public static void SetListingInformation(int _ageRating, string _currentMarket, string _description, string _formattedPrice, string _name)
        {
            lock (ms_lock)
            {
                ms_listing = new ListingInformation();
            }
        }

        public static void AddProductListing(string _key, ProductListing _listing)
        {
            lock (ms_lock)
            {
                ms_listing.ProductListings[_key] = _listing;
            }
        }

        // the user approves the next purchase of this product
        public static void ApprovePurchase(string _productId)
        {
            lock (ms_lock)
            {
                ms_approved.Add(_productId);
            }
        }
    }

    public static class CurrentApp
    {
        public static LicenseInformation LicenseInformation
        {
            get { return MockIAP.ms_licenses; }
        }

        public static Task<ListingInformation> LoadListingInformationAsync()
        {
            return Task.FromResult(MockIAP.ms_listing);
        }

        public static Task<string> RequestProductPurchaseAsync(string _productId, bool _includeReceipt)
        {
            lock (MockIAP.ms_lock)
            {
                if (!MockIAP.ms_approved.Remove(_productId))
                {
                    return Task.FromResult(string.Empty);
                }
                string receipt = "<Receipt ProductId=\"" + _productId + "\" PurchaseDate=\"" + DateTime.UtcNow.ToString("o") + "\" />";
                MockIAP.ms_receipts[_productId] = receipt;
                MockIAP.ms_licenses.ProductLicenses[_productId] = new ProductLicense
                {
                    IsActive = true,
                    IsConsumable = MockIAP.ms_listing.ProductListings[_productId].ProductType == Windows.ApplicationModel.Store.ProductType.Consumable
                };
                return Task.FromResult(_includeReceipt ? receipt : string.Empty);
            }
        }

        public static void ReportProductFulfillment(string _productId)
        {
            lock (MockIAP.ms_lock)
            {
                ProductLicense license;
                if (!MockIAP.ms_licenses.ProductLicenses.TryGetValue(_productId, out license) || !license.IsConsumable || !license.IsActive)
                {
                    throw new InvalidOperationException("Product " + _productId + " has no purchase to fulfil");
                }
                license.IsActive = false;
                MockIAP.ms_receipts.Remove(_productId);
            }
        }
    }

    public class MockReceiptStore
    {
        public Dictionary<string, string> EnumerateReceipts()
        {
            lock (MockIAP.ms_lock)
            {
                return new Dictionary<string, string>(MockIAP.ms_receipts);
            }
        }
    }
}
