/*
 * Tests of the in-app purchase calls the runner makes through ICPPInterface. Each test gets a
 * fresh app from Phone.Restart, turns the store on in sandbox or live mode, adds product JSON
 * built by Product and waits for the store to read "Available". Sandbox purchases are approved
 * through MockIAP. Live-store products are listed and licensed on CurrentApp, either before the
 * store loads or between loading and Acquire, and that timing decides what the test expects. The
 * tests share static phone state, and the assembly turns off test parallelisation, so they run one
 * at a time.
 */
using System;
using System.IO.IsolatedStorage;
using System.Linq;
using Microsoft.Phone.BackgroundTransfer;
using MockIAPLib;
using CurrentApp = Windows.ApplicationModel.Store.CurrentApp;
using ProductType = Windows.ApplicationModel.Store.ProductType;
using WinPhoneRunnerAppComponent;
using Xunit;

namespace WinPhoneRunnerAppInterop.Tests
{
    public class PurchaseTests
    {
        private static string Product(string _id, string _type, string _contentUrl = null)
        {
            // The content_url and local_path fields are added only when a URL is given. For
            // example, Product("gem", "Consumable") gives {"id":"gem","title":"A
            // gem","description":"D","price":"$1","type":"Consumable"}. Ids and URLs are pasted in
            // without escaping, so they must not contain quotes or backslashes.
            string content = _contentUrl == null ? "" : ",\"content_url\":\"" + _contentUrl + "\",\"local_path\":\"dlc\"";
            return "{\"id\":\"" + _id + "\",\"title\":\"A " + _id + "\",\"description\":\"D\",\"price\":\"$1\",\"type\":\"" + _type + "\"" + content + "}";
        }

        // the app started anew with its store activated, these products added and the store loaded
        private static ICPPInterface Store(bool _sandbox, params string[] _products)
        {
            // Restart quits the app and joins the UI thread before starting again, so each test
            // begins with new product state and an empty runner call log.
            ICPPInterface app = Phone.Restart();
            app.IAPActivate(_sandbox);
            foreach (string product in _products)
            {
                app.IAPAddProduct(product);
            }
            // This goes through Phone.Ui so it runs on the app's UI thread. The test fails if the
            // call throws or doesn't finish within ten seconds.
            Phone.Ui(() => app.IAPProductListComplete());
            // WaitFor polls every 10 ms for up to about ten seconds and then asserts the
            // condition.
            Phone.WaitFor(() => app.IAPStoreStatus() == "Available");
            return app;
        }

        private static void Acquire(ICPPInterface _app, int _index)
        {
            // The helper doesn't assume IAPAcquire has finished. It polls until the store status
            // reads "Available" again, so later checks see the settled result.
            _app.IAPAcquire(_index);
            Phone.WaitFor(() => _app.IAPStoreStatus() == "Available");
        }

        [Fact]
        public void SandboxListIsLoaded()
        {
            ICPPInterface app = Store(true, Product("sword", "Durable"), Product("gem", "Consumable"));
            Assert.Equal(2, app.IAPProductCount());
            Assert.Equal("gem", app.IAPProductID(1));
            Assert.Equal(new[] { "Available", "Available" }, new[] { app.IAPProductStatus(0), app.IAPProductStatus(1) });
            Assert.Contains("\"id\":\"sword\"", app.IAPProductDetails(0));
            // The call log has held only what was called since Restart, so both events come from
            // activating and loading the store.
            Assert.Contains("IAPEvent(-1)", Direct3DBackground.Calls);
            Assert.Contains("IAPEvent(1)", Direct3DBackground.Calls);
        }

        [Fact]
        public void SandboxPurchaseIsUnpaidUntilApproved()
        {
            ICPPInterface app = Store(true, Product("sword", "Durable"));
            // No purchase has been approved yet, so this first acquire must leave the product
            // unpaid. After ApprovePurchase, the second acquire succeeds.
            Acquire(app, 0);
            Assert.False(app.IAPProductPurchased(0));
            Assert.Equal("Available", app.IAPProductStatus(0));
            MockIAP.ApprovePurchase("sword");
            Acquire(app, 0);
            Assert.True(app.IAPProductPurchased(0));
            Assert.True(app.IAPProductDownloaded(0));
            Assert.Equal("Purchased", app.IAPProductStatus(0));
        }

        [Fact]
        public void SandboxConsumableIsConsumed()
        {
            ICPPInterface app = Store(true, Product("gem", "Consumable"));
            MockIAP.ApprovePurchase("gem");
            Acquire(app, 0);
            Assert.True(app.IAPProductPurchased(0));
            app.IAPConsume(0);
            Assert.False(app.IAPProductPurchased(0));
            Assert.False(app.IAPProductDownloaded(0));
            Assert.Equal("Available", app.IAPProductStatus(0));
            // Consuming a product that was already consumed is expected not to throw.
            app.IAPConsume(0);
        }

        [Fact]
        public void BadJsonIsSkippedAndIndexesOutOfRangeReadAsNothing()
        {
            // The malformed entry is dropped, so "sword" takes index 0 and index 1 is past the
            // end.
            ICPPInterface app = Store(true, "{not json", Product("sword", "Durable"));
            Assert.Equal(1, app.IAPProductCount());
            Assert.Equal("Invalid", app.IAPProductStatus(1));
            // The out-of-range getters read as nothing: an empty string for text and false for
            // flags.
            Assert.Equal(new[] { "", "", "" }, new[] { app.IAPProductID(-1), app.IAPProductDetails(1), app.IAPProductFiles(-1) });
            Assert.False(app.IAPProductPurchased(1) || app.IAPProductDownloaded(-1));
            // Acquiring or consuming past either end must not throw or change the store status.
            app.IAPAcquire(1);
            app.IAPConsume(-1);
            Assert.Equal("Available", app.IAPStoreStatus());
        }

        [Fact]
        public void StorePurchaseIsUnpaidAndUnlistedProductsStayUnavailable()
        {
            // Only live.coin gets a listing, so live.unlisted is expected to read "Unavailable" in
            // live mode.
            CurrentApp.AddProductListing("live.coin", ProductType.Consumable);
            ICPPInterface app = Store(false, Product("live.coin", "Consumable"), Product("live.unlisted", "Durable"));
            Assert.Equal(new[] { "Available", "Unavailable" }, new[] { app.IAPProductStatus(0), app.IAPProductStatus(1) });
            Acquire(app, 0);
            Assert.False(app.IAPProductPurchased(0));
            Assert.Equal("Available", app.IAPProductStatus(0));
        }

        [Fact]
        public void GrantedLicenceIsDeliveredAfterAcquire()
        {
            CurrentApp.AddProductListing("live.sword", ProductType.Durable);
            ICPPInterface app = Store(false, Product("live.sword", "Durable"));
            Assert.False(app.IAPProductPurchased(0));
            // The licence is granted only after the store has loaded, so the product counts as
            // purchased only after the next Acquire.
            CurrentApp.GrantLicense("live.sword");
            Acquire(app, 0);
            Assert.True(app.IAPProductPurchased(0));
            Assert.True(app.IAPProductDownloaded(0));
            Assert.Equal("Purchased", app.IAPProductStatus(0));
        }

        [Fact]
        public void ContentIsDownloadedAndHandedToTheRunner()
        {
            using (WebServer server = new WebServer())
            {
                CurrentApp.AddProductListing("live.dlc", ProductType.Durable);
                // The licence is granted before the store loads. The download then starts without
                // any Acquire, and the test waits for "Purchased".
                CurrentApp.GrantLicense("live.dlc");
                ICPPInterface app = Store(false, Product("live.dlc", "Durable", server.Url + "dlc.zip"));
                Phone.WaitFor(() => app.IAPProductStatus(0) == "Purchased");
                Assert.True(app.IAPProductDownloaded(0));
                Assert.Equal("{\"files\":[]}", app.IAPProductFiles(0));
                // The second argument matches the product's local_path field, which is "dlc".
                Assert.Contains("ExpandCompressedFile([Unknown], dlc)", Direct3DBackground.Calls);
                // The fetched file lands in isolated storage under shared/transfers, named after
                // the last segment of the URL.
                Assert.True(IsolatedStorageFile.GetUserStoreForApplication().FileExists("shared/transfers/dlc.zip"));

                app.IAPConsume(0);
                Acquire(app, 0);
                Phone.WaitFor(() => app.IAPProductStatus(0) == "Purchased");
                // After a consume and a second purchase, exactly one background transfer request
                // for the URL must remain.
                Assert.Single(BackgroundTransferService.Requests, request => request.RequestUri == new Uri(server.Url + "dlc.zip"));
            }
        }

        [Fact]
        public void FailedDownloadEndsTheProductFailed()
        {
            using (WebServer server = new WebServer())
            {
                CurrentApp.AddProductListing("live.lost", ProductType.Durable);
                CurrentApp.GrantLicense("live.lost");
                // A fresh GUID in the path means the server has no such file, so the download must
                // end with the product "Failed" and not downloaded.
                ICPPInterface app = Store(false, Product("live.lost", "Durable", server.Url + "missing/" + Guid.NewGuid() + ".zip"));
                Phone.WaitFor(() => app.IAPProductStatus(0) == "Failed");
                Assert.False(app.IAPProductDownloaded(0));
            }
        }
    }
}
