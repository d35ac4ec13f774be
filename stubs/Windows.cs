// Stand-in for the phone's Windows Runtime services: the live store (Windows.ApplicationModel.Store, a billing
// service: it serves the listing a test gives it and answers every purchase unpaid; only a test's own
// GrantLicense makes a licence active), the launcher (Windows.System) and the display (Windows.Graphics.Display).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Windows.ApplicationModel.Store
{
    public enum ProductType
    {
        Unknown,
        Durable,
        Consumable
    }

    public class ProductListing
    {
        public string ProductId { get; internal set; }
        public ProductType ProductType { get; internal set; }
    }

    public class ProductLicense
    {
        public bool IsActive { get; internal set; }
        public bool IsConsumable { get; internal set; }
    }

    public class ListingInformation
    {
        public IReadOnlyDictionary<string, ProductListing> ProductListings { get; internal set; }
    }

    public class LicenseInformation
    {
        internal Dictionary<string, ProductLicense> m_licenses = new Dictionary<string, ProductLicense>();

        public IReadOnlyDictionary<string, ProductLicense> ProductLicenses
        {
            get { return m_licenses; }
        }
    }

    public static class CurrentApp
    {
        private static Dictionary<string, ProductListing> ms_listings = new Dictionary<string, ProductListing>();

        public static LicenseInformation LicenseInformation { get; } = new LicenseInformation();

        public static Task<ListingInformation> LoadListingInformationAsync()
        {
            return Task.Run(() => new ListingInformation { ProductListings = new Dictionary<string, ProductListing>(ms_listings) });
        }

        // the store takes no payment here: the purchase ends with no licence
        public static Task<string> RequestProductPurchaseAsync(string _productId, bool _includeReceipt)
        {
            return Task.Run(() => string.Empty);
        }

        public static void ReportProductFulfillment(string _productId)
        {
            ProductLicense license;
            if (LicenseInformation.m_licenses.TryGetValue(_productId, out license) && license.IsConsumable)
            {
                license.IsActive = false;
            }
        }

        // a test lists a product in the store
        public static void AddProductListing(string _productId, ProductType _type)
        {
            ms_listings[_productId] = new ProductListing { ProductId = _productId, ProductType = _type };
            LicenseInformation.m_licenses[_productId] = new ProductLicense { IsConsumable = _type == ProductType.Consumable };
        }

        // a test grants the licence that a payment would
        public static void GrantLicense(string _productId)
        {
            LicenseInformation.m_licenses[_productId].IsActive = true;
        }
    }
}

namespace Windows.System
{
    public static class Launcher
    {
        // hands the URI to the phone, which opens it in the app that takes it and answers later, off the
        // caller's thread; here it is written out
        public static async Task<bool> LaunchUriAsync(Uri _uri)
        {
            await Task.Delay(10).ConfigureAwait(false);
            Console.WriteLine("launcher: " + _uri);
            // The phone's launcher answers false when no app takes the URI; this stub always
            // answers true.
            return true;
        }
    }
}

namespace Windows.Graphics.Display
{
    public static class DisplayProperties
    {
        // the display's logical DPI; a test may set another
        public static float LogicalDpi { get; set; } = 96.0f;
    }
}
