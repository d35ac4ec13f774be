/*
 * Lets the native component reach managed phone services through the ICPPInterface methods. Many
 * calls go straight to static members of MainPage (dialogs, ads, accelerometer readings, HTTP
 * requests, analytics, debug output). The rest call platform APIs directly: live tile updates,
 * device and network queries, XNA media state, Flurry analytics and in-app purchases through a
 * lazily created InappPurchases object. Tile setters mutate the tile data objects kept on MainPage
 * and push them with ShellTile.Update, so a value set by one call is sent again by every later
 * update of the same tile type. The purchase methods other than IAPActivate and IAPStoreStatus
 * dereference m_iap, so IAPActivate has to run before them.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Advertising.Mobile.UI;
using Microsoft.Phone.Shell;
using Microsoft.Devices;
using Microsoft.Phone.Net.NetworkInformation;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using WinPhoneRunnerAppComponent;
using System.Windows.Media;

namespace WinPhoneRunnerAppInterop
{
    public class CPPInterface : ICPPInterface
    {
        private ICSInterface m_interface;

        public CPPInterface(ICSInterface _interface)
        {
            m_interface = _interface;         
        }

        public int CreateThread(int _pFunc, int _pPayload)
        {
            return 0;
        }

        public void ShowMessage(string _caption, string _string, int _id)
        {
            MainPage.showMessage(_caption, _string, _id);
        }

        /// <summary>
        /// Writes the badge count into whichever data object matches MainPage.ms_TileType. If the
        /// type matches none of the three cases, nothing is updated.
        /// </summary>
        public void SetTile_Common_Count(int _count)
        {
            // The application's own tile is the first entry of ShellTile.ActiveTiles, so that is
            // the tile every setter in this class changes.
            ShellTile tile = ShellTile.ActiveTiles.First();

            if (tile != null)
            {
                switch (MainPage.ms_TileType)
                {
                    case MainPage.TileType.Flip:
                        {
                            // This is the shared object on MainPage, not a copy, so the new count
                            // is kept and resent by later Flip updates such as a title change.
                            FlipTileData data = MainPage.ms_FlipTileData;
                            data.Count = _count;
                            tile.Update(data);
                            break;
                        }

                    case MainPage.TileType.Iconic:
                        {
                            IconicTileData data = MainPage.ms_IconicTileData;
                            data.Count = _count;
                            tile.Update(data);
                            break;
                        }

                    case MainPage.TileType.Cyclic:
                        {
                            CycleTileData data = MainPage.ms_CycleTileData;
                            data.Count = _count;
                            tile.Update(data);
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Title is common to all three tile templates, so it uses the same three-way switch as the
        /// count.
        /// </summary>
        public void SetTile_Common_Title(string _title)
        {
            ShellTile tile = ShellTile.ActiveTiles.First();

            if (tile != null)
            {
                switch (MainPage.ms_TileType)
                {
                    case MainPage.TileType.Flip:
                        {
                            FlipTileData data = MainPage.ms_FlipTileData;
                            data.Title = _title;
                            tile.Update(data);
                            break;
                        }

                    case MainPage.TileType.Iconic:
                        {
                            IconicTileData data = MainPage.ms_IconicTileData;
                            data.Title = _title;
                            tile.Update(data);
                            break;
                        }

                    case MainPage.TileType.Cyclic:
                        {
                            CycleTileData data = MainPage.ms_CycleTileData;
                            data.Title = _title;
                            tile.Update(data);
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// This and the other Flip-only setters do nothing unless the tile was set up as Flip. The
        /// same gate is used for Iconic and Cyclic below.
        /// </summary>
        public void SetTile_Flip_BackContent(string _content)
        {
            ShellTile tile = ShellTile.ActiveTiles.First();

            if (tile != null && MainPage.ms_TileType == MainPage.TileType.Flip)
            {
                FlipTileData data = MainPage.ms_FlipTileData;
                data.BackContent = _content;
                tile.Update(data);
            }
        }

        public void SetTile_Flip_BackContentWide(string _content)
        {
            ShellTile tile = ShellTile.ActiveTiles.First();

            if (tile != null && MainPage.ms_TileType == MainPage.TileType.Flip)
            {
                FlipTileData data = MainPage.ms_FlipTileData;
                data.WideBackContent = _content;
                tile.Update(data);
            }
        }

        public void SetTile_Flip_BackImage(string _localFilename)
        {
            ShellTile tile = ShellTile.ActiveTiles.First();

            if (tile != null && MainPage.ms_TileType == MainPage.TileType.Flip)
            {
                FlipTileData data = MainPage.ms_FlipTileData;
                // The file name is combined with the /Assets folder and kept as a relative Uri. A
                // rooted file name makes Path.Combine return that name alone.
                data.BackBackgroundImage = new Uri(Path.Combine("/Assets", _localFilename), UriKind.Relative);
                tile.Update(data);
            }
        }

        public void SetTile_Flip_BackImageWide(string _localFilename)
        {
            ShellTile tile = ShellTile.ActiveTiles.First();

            if (tile != null && MainPage.ms_TileType == MainPage.TileType.Flip)
            {
                FlipTileData data = MainPage.ms_FlipTileData;
                data.WideBackBackgroundImage = new Uri(Path.Combine("/Assets", _localFilename), UriKind.Relative);
                tile.Update(data);
            }
        }

        public void SetTile_Flip_BackTitle(string _title)
        {
            ShellTile tile = ShellTile.ActiveTiles.First();

            if (tile != null && MainPage.ms_TileType == MainPage.TileType.Flip)
            {
                FlipTileData data = MainPage.ms_FlipTileData;
                data.BackTitle = _title;
                tile.Update(data);
            }
        }

        public void SetTile_Flip_FrontImage(string _localFilename)
        {
            ShellTile tile = ShellTile.ActiveTiles.First();

            if (tile != null && MainPage.ms_TileType == MainPage.TileType.Flip)
            {
                FlipTileData data = MainPage.ms_FlipTileData;
                data.BackgroundImage = new Uri(Path.Combine("/Assets", _localFilename), UriKind.Relative);
                tile.Update(data);
            }
        }

        public void SetTile_Flip_FrontImageSmall(string _localFilename)
        {
            ShellTile tile = ShellTile.ActiveTiles.First();

            if (tile != null && MainPage.ms_TileType == MainPage.TileType.Flip)
            {
                FlipTileData data = MainPage.ms_FlipTileData;
                data.SmallBackgroundImage = new Uri(Path.Combine("/Assets", _localFilename), UriKind.Relative);
                tile.Update(data);
            }
        }

        public void SetTile_Flip_FrontImageWide(string _localFilename)
        {
            ShellTile tile = ShellTile.ActiveTiles.First();

            if (tile != null && MainPage.ms_TileType == MainPage.TileType.Flip)
            {
                FlipTileData data = MainPage.ms_FlipTileData;
                data.WideBackgroundImage = new Uri(Path.Combine("/Assets", _localFilename), UriKind.Relative);
                tile.Update(data);
            }
        }

        /// <summary>
        /// Each channel is cast to byte, so values outside 0 to 255 wrap rather than clamp. For
        /// example, 300 becomes 44 and 256 becomes 0. Alpha is fixed at 255, so the colour is
        /// always opaque.
        /// </summary>
        public void SetTile_Iconic_BackgroundColour(int _r, int _g, int _b)
        {
            ShellTile tile = ShellTile.ActiveTiles.First();

            if (tile != null &&  MainPage.ms_TileType == MainPage.TileType.Iconic)
            {
                IconicTileData data = MainPage.ms_IconicTileData;
                data.BackgroundColor = System.Windows.Media.Color.FromArgb(255, (byte)_r, (byte)_g, (byte)_b);
                tile.Update(data);
            }
        }

        public void SetTile_Iconic_IconImage(string _localFilename)
        {
            ShellTile tile = ShellTile.ActiveTiles.First();

            if (tile != null &&  MainPage.ms_TileType == MainPage.TileType.Iconic)
            {
                IconicTileData data = MainPage.ms_IconicTileData;
                data.IconImage = new Uri(Path.Combine("/Assets", _localFilename), UriKind.Relative);
                tile.Update(data);
            }
        }

        public void SetTile_Iconic_SmallIconImage(string _localFilename)
        {
            ShellTile tile = ShellTile.ActiveTiles.First();

            if (tile != null &&  MainPage.ms_TileType == MainPage.TileType.Iconic)
            {
                IconicTileData data = MainPage.ms_IconicTileData;
                data.SmallIconImage = new Uri(Path.Combine("/Assets", _localFilename), UriKind.Relative);
                tile.Update(data);
            }
        }

        public void SetTile_Iconic_WideContent(string _content, int _index)
        {
            ShellTile tile = ShellTile.ActiveTiles.First();

            if (tile != null &&  MainPage.ms_TileType == MainPage.TileType.Iconic)
            {
                IconicTileData data = MainPage.ms_IconicTileData;

                // Indexes 0, 1 and 2 select the three wide content lines. Any other index,
                // negative ones included, overwrites the first line.
                switch (_index)
                {
                    case 0: data.WideContent1 = _content; break;
                    case 1: data.WideContent2 = _content; break;
                    case 2: data.WideContent3 = _content; break;
                    default: data.WideContent1 = _content; break;
                }

                tile.Update(data);
            }
        }

        public void SetTile_Cycle_CycleImages(string[] _localFilenames, int _numImages)
        {
            // The count is limited to the range 1 to 9. Zero or a negative count returns without
            // touching the tile, and 12 becomes 9.
            if (_numImages <= 0)
                return;
            else if (_numImages > 9)
                _numImages = 9;

            // If the array holds fewer names than the clamped count, the call is ignored. For
            // example, a count of 3 with 2 names does nothing. A null array throws here.
            if (_localFilenames.Length < _numImages)
                return;

            ShellTile tile = ShellTile.ActiveTiles.First();

            if (tile != null &&  MainPage.ms_TileType == MainPage.TileType.Cyclic)
            {
                List<Uri> imagesList = new List<Uri>();

                int index = 0;

                for (; index < _numImages; index++)
                    imagesList.Add(new Uri(Path.Combine("/Assets", _localFilenames[index]), UriKind.Relative));

                // The remaining slots are filled with empty relative Uris, so the list always has
                // nine entries. For example, 3 images give 3 asset paths followed by 6 empty
                // entries, which replace any images set earlier in those slots.
                for (; index < 9; index++)
                    imagesList.Add(new Uri("", UriKind.Relative));

                CycleTileData data = MainPage.ms_CycleTileData;                
                data.CycleImages = imagesList;
                tile.Update(data);
            }
        }

        public void SetTile_Cycle_SmallBackgroundImage(string _localFilename)
        {
            ShellTile tile = ShellTile.ActiveTiles.First();

            if (tile != null &&  MainPage.ms_TileType == MainPage.TileType.Cyclic)
            {
                CycleTileData data = MainPage.ms_CycleTileData;
                data.SmallBackgroundImage = new Uri(Path.Combine("/Assets", _localFilename), UriKind.Relative);
                tile.Update(data);
            }
        }

        /// <summary>
        /// Always reports 0 once MainPage.Quit returns.
        /// </summary>
        public int Quit()
        {
            MainPage.Quit();
            return 0;
        }

        public void CreateAd(string _appID, string _adUnitID, int _type, int _index)
        {
            MainPage.CreateAd(_appID, _adUnitID, _type, _index);
        }

        public void EnableAd(int _origX, int _origY, int _x, int _y, int _rotModifier, int _index)
        {
            MainPage.EnableAd(_origX, _origY, _x, _y, _rotModifier, _index);
        }
        
        public void MoveAd(int _origX, int _origY, int _x, int _y, int _rotModifier, int _index)
        {
            MainPage.MoveAd(_origX, _origY, _x, _y, _rotModifier, _index);
        }

        public void SetAdVisible(int _index, bool _isVisible)
        {
            MainPage.SetAdVisible(_index, _isVisible);
        }

        public bool IsAdVisible(int _index)
        {
            return MainPage.IsAdVisible(_index);
        }

        public int GetAdOrigPosX(int _index)
        {
            return MainPage.GetAdOrigPosX(_index);
        }

        public int GetAdOrigPosY(int _index)
        {
            return MainPage.GetAdOrigPosY(_index);
        }

        public int GetAdWidth(int _index)
        {
            return MainPage.GetAdWidth(_index);
        }

        public int GetAdHeight(int _index)
        {
            return MainPage.GetAdHeight(_index);
        }

        public int GetMaxAds()
        {
            return MainPage.GetMaxAds();
        }

        /// <summary>
        /// Packs device traits into bit flags. Only bit 8 (value 256) is set here, on the emulator,
        /// so a real device returns 0.
        /// </summary>
        public int GetDeviceType()
        {
            int code = 0;

            if (Microsoft.Devices.Environment.DeviceType == DeviceType.Emulator)
                code |= (1 << 8);

            return code;
        }

        public bool IsInEmulator()
        {
            if (Microsoft.Devices.Environment.DeviceType == DeviceType.Emulator)
                return true;

            return false;
        }

        public bool IsNetworkAvailable()
        {
            if (DeviceNetworkInformation.IsNetworkAvailable == true)
                return true;

            return false;
        }

        public bool IsBackgroundMusicPlaying()
        {
            // MediaPlayer.GameHasControl is false while the user's own music owns playback. This
            // therefore returns true only for outside music that is actually playing, not for the
            // app's own media.
            if (MediaPlayer.GameHasControl == false && MediaPlayer.State == MediaState.Playing)
                return true;

            return false;
        }

        /// <summary>
        /// XNA types such as the MediaPlayer queried above need FrameworkDispatcher.Update to be
        /// pumped regularly outside an XNA game loop. The native side is expected to call this
        /// periodically.
        /// </summary>
        public void UpdateXnaFrameworkDispatcher()
        {
            FrameworkDispatcher.Update();
        }

        public double GetOSVersion()
        {
            Version version = System.Environment.OSVersion.Version;
            // Packs major and minor into one number: major times 65536 plus minor. For example,
            // 8.0 gives 524288 and 8.10 gives 524298. Build and revision numbers are dropped.
            return (version.Major * 65536.0) + (version.Minor);
        }

        /// <summary>
        /// Blocks the calling thread for the given number of milliseconds.
        /// </summary>
        public void ThreadSleep(int _time)
        {
            System.Threading.Thread.Sleep(_time);
        }

        /// <summary>
        /// With idle detection disabled, the phone does not lock or dim the screen during user
        /// inactivity. Enabling it restores the normal timeout.
        /// </summary>
        public void SetPowersaveEnable(bool _enable)
        {
            if (_enable)
                PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Enabled;
            else
                PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
        }

        public void InputDialog(string _pCaption, string _pPrompt, string _pInitialValue, int _id)
        {
            MainPage.inputDialog(_pCaption, _pPrompt, _pInitialValue, _id);
        }

        public string GetLanguage()
        {
            // Returns only the two-letter language code of the UI culture, such as "en", without
            // the region.
            return System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        }

        /// <summary>
        /// Carries the launch result from DoOpenURL back to OpenURL. OpenURL resets it to false
        /// before each launch.
        /// </summary>
        bool m_ret = false;

        private async System.Threading.Tasks.Task DoOpenURL(string _url)
        {
            var uri = new Uri(_url);
            // ConfigureAwait(false) lets the continuation run without the captured context.
            // Without it, the blocking Wait in OpenURL could deadlock when called on the UI
            // thread.
            m_ret = await Windows.System.Launcher.LaunchUriAsync(uri).ConfigureAwait(false);
        }

        public bool OpenURL(string _url)
        {
            m_ret = false;
            try
            {
                // Blocks until the launch completes. A bad URL makes the Uri constructor throw
                // inside the async method, and that exception surfaces here as an
                // AggregateException. It is swallowed, and false is returned.
                DoOpenURL(_url).Wait();
            }
            catch (AggregateException)
            {
            }
            return m_ret;
        }

        /// <summary>
        /// Returns the last value stored on MainPage. No sensor is read here.
        /// </summary>
        public double GetAccelX()
        {
            return MainPage.ms_accelX;
        }

        public double GetAccelY()
        {
            return MainPage.ms_accelY;
        }

        public double GetAccelZ()
        {
            return MainPage.ms_accelZ;
        }

        /// <summary>
        /// This is the logical DPI reported by the display, not a physical measurement.
        /// </summary>
        public float GetDPI()
        {
            return Windows.Graphics.Display.DisplayProperties.LogicalDpi;
        }

        /// <summary>
        /// Goes through the MainPage instance in ms_page rather than a static member. The _id is
        /// passed along so the caller can match the response to this request.
        /// </summary>
        public void HttpGet(string _url, int _id)
        {
            MainPage.ms_page.httpGet(_url, _id);
        }

        public void HttpPost(string _url, string _post, int _id)
        {
            MainPage.ms_page.httpPost(_url, _post, _id);
        }

        /// <summary>
        /// Stays null until IAPActivate creates it.
        /// </summary>
        private InappPurchases m_iap;

        public void Flurry_StartSession(string _apiKey)
        {
            FlurryWP8SDK.Api.StartSession(_apiKey);
        }

        /// <summary>
        /// Logs an untimed event with no parameters, using the defaults of LogEventEx.
        /// </summary>
        public void Flurry_LogEvent(string _eventId)
        {
            Flurry_LogEventEx(_eventId);
        }

        /// <summary>
        /// When _numParams is zero, the overload without parameters is used.
        /// </summary>
        public void Flurry_LogEventEx(string _eventId, bool _timed = false, int _numParams = 0, string[] paramStrings = null)
        {
            if (_numParams == 0)
            {
                FlurryWP8SDK.Api.LogEvent(_eventId, _timed);
            }
            else
            {
                var parameters = new List<FlurryWP8SDK.Models.Parameter>();

                // paramStrings holds key/value pairs side by side. Pair c reads entries 2c and
                // 2c+1, so the array needs at least twice _numParams entries. For example, 2
                // params read ("level","3") and ("mode","hard") from entries 0 to 3. A negative
                // count skips the loop and logs an empty list.
                for (int c = 0; c < _numParams; c++)
                    parameters.Add(new FlurryWP8SDK.Models.Parameter(paramStrings[c * 2], paramStrings[c * 2 + 1]));

                FlurryWP8SDK.Api.LogEvent(_eventId, parameters, _timed);
            }
        }

        public void GA_StartSession(string _propertyID)
        {
            MainPage.CreateGoogleAnalyticsObject(_propertyID);
        }

        public void GA_LogEvent(string _actionID, string _label, int _value)
        {
            MainPage.GA_LogEvent(_actionID, _label, _value);
        }

        public void IAPActivate(bool _sandbox)
        {
            // Only the first call creates the purchase object. Later calls keep it even if they
            // pass a different sandbox flag.
            if(m_iap == null)
                m_iap = new InappPurchases(_sandbox);
        }

        /// <summary>
        /// Products are added as JSON before IAPProductListComplete loads the store.
        /// </summary>
        public void IAPAddProduct(string _productsJSON)
        {
            m_iap.AddProductJSON(_productsJSON);
        }

        public void IAPProductListComplete()
        {
            m_iap.LoadStore();
        }

        public int IAPProductCount()
        {
            // Throws if IAPActivate has not run, and so do the index checks in IAPProductID and
            // IAPProductStatus that call it.
            return m_iap.Products.Count;
        }

        public string IAPStoreStatus()
        {
            // This is the only purchase query here that checks for activation, returning "Not
            // Enabled" before IAPActivate.
            if (m_iap != null)
                return m_iap.StoreStatus;

            return "Not Enabled";
        }

        public void IAPAcquire(int _listIndex)
        {
            m_iap.ProductAcquire(_listIndex);
        }

        public void IAPConsume(int _listIndex)
        {
            m_iap.ProductConsume(_listIndex);
        }

        public bool IAPProductPurchased(int _listIndex)
        {
            return m_iap.ProductPurchased(_listIndex);
        }

        public bool IAPProductDownloaded(int _listIndex)
        {
            return m_iap.ProductDownloaded(_listIndex);
        }

        public string IAPProductID(int _listIndex)
        {
            // An index outside 0 to count-1 returns an empty string instead of throwing.
            if (_listIndex >= 0 && _listIndex < IAPProductCount())
                return m_iap.Products[_listIndex].id;

            return "";
        }

        public string IAPProductStatus(int _listIndex)
        {
            // Out-of-range indexes report "Invalid" instead of throwing.
            if (_listIndex >= 0 && _listIndex < IAPProductCount())
                return m_iap.Products[_listIndex].status;

            return "Invalid";
        }

        public string IAPProductDetails(int _listIndex)
        {
            return m_iap.ProductDetails(_listIndex);
        }

        public string IAPProductFiles(int _listIndex)
        {
            return m_iap.ProductFiles(_listIndex);
        }

        /// <summary>
        /// The username and password are passed as the dialog's initial values. The _id tags the
        /// result for the caller.
        /// </summary>
        public void LoginDialog(string _pUsername, string _pPassword, int _id)
        {
            MainPage.loginDialog(_pUsername, _pPassword, _id);
        }

        public void QuestionDialog(string _pCaption, string _pPrompt, int _id)
        {
            MainPage.questionDialog(_pCaption, _pPrompt, _id);
        }

        /// <summary>
        /// Passes the address and port to MainPage, which opens the connection that OutputDebug
        /// writes to.
        /// </summary>
        public void InitialiseDebugOutputConnection(string _IPaddress, int _port)
        {
            MainPage.InitialiseDebugOutputConnection(_IPaddress, _port);
        }

        public void CloseDebugOutputConnection()
        {
            MainPage.CloseDebugOutputConnection();
        }

        public void OutputDebug(string _msg)
        {
            MainPage.OutputDebug(_msg);
        }
    }
}
