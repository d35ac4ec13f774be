/*
 * Hosts a Direct3D drawing surface and bridges it to native runner code. It forwards touch,
 * orientation, back-key and accelerometer input, and relays the results of popup dialogs, HTTP
 * requests and ad placement back through Direct3DBackground calls. Static entry points reach the
 * one page through ms_page, so the constructor must run before any of them. Work that touches UI
 * elements either runs directly when already on the dispatcher thread or is queued with
 * BeginInvoke. The dialogs share one DialogID, and ads live in a fixed array of MAX_ADS slots
 * filled by InitAds.
 */
using Microsoft.Phone.Controls;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using WinPhoneRunnerAppComponent;



namespace WinPhoneRunnerAppInterop
{
	/// <summary>
	/// Owns one AudioInterface and exposes its ThreadFunction as a parameterless method, so
	/// SpawnAudioThread can use it as a thread start delegate.
	/// </summary>
	public class AudioThreadClass
	{
		public WinPhoneRunnerAppComponent.AudioInterface m_audioInterface;
		public AudioThreadClass()
		{
			m_audioInterface = new WinPhoneRunnerAppComponent.AudioInterface();
		}

		/// <summary>
		/// Runs on the dedicated audio thread and returns only when ThreadFunction returns.
		/// </summary>
		public void AudioThreadWorker()
		{
			m_audioInterface.ThreadFunction();
		}
	}


    public partial class MainPage : PhoneApplicationPage
    {

		//C++
		const int RUNNER_ORIENTATION_LANDSCAPE_RIGHT = 0x0001;
		const int RUNNER_ORIENTATION_LANDSCAPE_LEFT = 0x0002;
		const int RUNNER_ORIENTATION_PORTRAIT_CORRECT = 0x0004;
		const int RUNNER_ORIENTATION_PORTRAIT_UPSIDE_DOWN = 0x0008;
		/// <summary>
		/// Combined masks for when the exact side is unknown: PORTRAIT is 0x0004|0x0008 = 0x000C
		/// and LANDSCAPE is 0x0001|0x0002 = 0x0003.
		/// </summary>
		const int RUNNER_ORIENTATION_PORTRAIT = RUNNER_ORIENTATION_PORTRAIT_CORRECT | RUNNER_ORIENTATION_PORTRAIT_UPSIDE_DOWN;
		const int RUNNER_ORIENTATION_LANDSCAPE = RUNNER_ORIENTATION_LANDSCAPE_RIGHT | RUNNER_ORIENTATION_LANDSCAPE_LEFT;

		/// <summary>
		/// Ad type codes read by GetRawAdWidth and GetRawAdHeight; any other value gives a 0 by 0
		/// size.
		/// </summary>
		const int WP8_AD_TYPE_XXL_IMAGE = 0;
		const int WP8_AD_TYPE_XL_IMAGE = 1;
		const int WP8_AD_TYPE_TEXT = 2;

		/// <summary>
		/// Number of ad slots; every static ad accessor range-checks its index against it.
		/// </summary>
		const int MAX_ADS = 5;

		// TILE

		public static class TileType
		{
			/// <summary>
			/// Kept when none of the tile updates in DetermineTileType succeeds.
			/// </summary>
			public const int Unknown = -1;
			public const int Flip = 0;
			public const int Iconic = 1;
			public const int Cyclic = 2;
		}

		// MEMBERS

        Direct3DBackground m_d3dBackground;
		CPPInterface m_interface;
		AdInfo[] m_ads;
		static System.Threading.Thread ms_AudioThread;

		// STATIC MEMBERS

		public static MainPage ms_page;
		/// <summary>
		/// An instance field despite its prefix; it stays null when the device has no
		/// accelerometer.
		/// </summary>
		public Microsoft.Devices.Sensors.Accelerometer ms_accel;
		/// <summary>
		/// Overwritten on each accelerometer reading and never reset, so only the latest reading is
		/// available.
		/// </summary>
		public static double ms_accelX;
		public static double ms_accelY;
		public static double ms_accelZ;
		public static GoogleAnalyticsTracker.Tracker ms_GATracker;
		public static SocketClient ms_NetworkClient;
		/// <summary>
		/// Holds one of the TileType constants, set by DetermineTileType.
		/// </summary>
		public static int ms_TileType;
		public static Microsoft.Phone.Shell.FlipTileData ms_FlipTileData;
		public static Microsoft.Phone.Shell.IconicTileData ms_IconicTileData;
		public static Microsoft.Phone.Shell.CycleTileData ms_CycleTileData;

		// DIALOGS

		public int DialogID { get; set; }

        public MainPage()
        {
            // The page's orientation at construction is passed in as runner flags, so rendering
            // starts with the right layout.
            m_d3dBackground = new Direct3DBackground(TranslateOrientation(Orientation));
            m_interface = new CPPInterface(m_d3dBackground);
            m_d3dBackground.SetInterface(m_interface);

			// Set before anything else can call the static helpers, since they all go through
			// ms_page.
			ms_page = this;

            // Creates the named XAML elements; every step below uses them.
            InitializeComponent();

			// assign DrawingSurfaceBackGround contentprovider, handlers and manipulation handlers

			DrawingSurfaceBackground.SetBackgroundContentProvider(m_d3dBackground.CreateContentProvider());
			DrawingSurfaceBackground.SetBackgroundManipulationHandler(m_d3dBackground);

			// pop-up dialogs

			InputDialog.Visibility = Visibility.Collapsed;
			QuestionDialog.Visibility = Visibility.Collapsed;
			LoginDialog.Visibility = Visibility.Collapsed;
			MessageDialog.Visibility = Visibility.Collapsed;

			// accelerometer

			if (Microsoft.Devices.Sensors.Accelerometer.IsSupported == true)
			{
				// The handler is attached before Start so that no reading is missed.
				ms_accel = new Microsoft.Devices.Sensors.Accelerometer();
				ms_accel.CurrentValueChanged += new EventHandler<Microsoft.Devices.Sensors.SensorReadingEventArgs<Microsoft.Devices.Sensors.AccelerometerReading>>(ms_accel_CurrentValueChanged);
				ms_accel.Start();
			}

			// tile

			DetermineTileType();

			// adverts

			InitAds();

			// audio

			SpawnAudioThread();

			// manipulation handlers

			System.Windows.Input.Touch.FrameReported += new System.Windows.Input.TouchFrameEventHandler(OnTouchFrameEvent);
        }

        /// <summary>
        /// Forwards each point in the frame to the native side with its TouchDevice.Id, so several
        /// fingers can be tracked at once. Coordinates are truncated to int, so 12.7 becomes 12,
        /// and actions other than Down, Move and Up are ignored.
        /// </summary>
        public void OnTouchFrameEvent(object sender, System.Windows.Input.TouchFrameEventArgs e)
        {
            System.Windows.Input.TouchPointCollection touchPoints = e.GetTouchPoints(null);
            if(touchPoints.Count > 0)
            {
                for (int t = 0, count = touchPoints.Count; t < count; ++t)
                {
                    System.Windows.Input.TouchPoint p = touchPoints[t];
                    if(p.Action == System.Windows.Input.TouchAction.Down)
                    {
                        m_d3dBackground.OnTouchPressed((int)p.Position.X, (int)p.Position.Y, p.TouchDevice.Id);                    
                    }
                    else if(p.Action == System.Windows.Input.TouchAction.Move)
                    {
                        m_d3dBackground.OnTouchMoved((int)p.Position.X, (int)p.Position.Y, p.TouchDevice.Id);                    
                    }
                    else if(p.Action == System.Windows.Input.TouchAction.Up)
                    {
                        m_d3dBackground.OnTouchReleased((int)p.Position.X, (int)p.Position.Y, p.TouchDevice.Id);                    
                    }    
                }
            }              
        }


		/// <summary>
		/// Probes which tile data the first active tile accepts by updating it with
		/// StandardTileData (recorded as Flip), then IconicTileData, then CycleTileData. The first
		/// update that does not throw decides ms_TileType.
		/// </summary>
		private void DetermineTileType()
		{
			ms_TileType = TileType.Unknown;
			Microsoft.Phone.Shell.ShellTile tile = Microsoft.Phone.Shell.ShellTile.ActiveTiles.First();

			if (tile != null)
			{
				try
				{
					Microsoft.Phone.Shell.StandardTileData stdTile = new Microsoft.Phone.Shell.StandardTileData();
					tile.Update(stdTile);
					ms_TileType = TileType.Flip;
				}
				catch
				{
					try
					{
						Microsoft.Phone.Shell.IconicTileData iconicTile = new Microsoft.Phone.Shell.IconicTileData();
						tile.Update(iconicTile);
						ms_TileType = TileType.Iconic;
					}
					catch
					{
						try
						{
							Microsoft.Phone.Shell.CycleTileData cycleTile = new Microsoft.Phone.Shell.CycleTileData();
							tile.Update(cycleTile);
							ms_TileType = TileType.Cyclic;
						}
						catch
						{
							ms_TileType = TileType.Unknown;
						}
					}
				}
			}

			// Created whatever type was detected, so these three objects are never null
			// afterwards.
			ms_FlipTileData = new Microsoft.Phone.Shell.FlipTileData();
			ms_IconicTileData = new Microsoft.Phone.Shell.IconicTileData();
			ms_CycleTileData = new Microsoft.Phone.Shell.CycleTileData();
		}

		// DEBUGGING

		public static void InitialiseDebugOutputConnection(string _IPaddress, int _port)
		{
			ms_NetworkClient = new SocketClient();
			string connectResult = ms_NetworkClient.Connect(_IPaddress, _port);
			// Connect reports its outcome as a string; any result other than "Success" drops the
			// client, which turns OutputDebug into a no-op.
			if (connectResult != "Success")
			{
				ms_NetworkClient = null;
				return;
			}

			ms_NetworkClient.Send("Starting debug output...\n");
		}

		/// <summary>
		/// Nulling the client makes later OutputDebug calls do nothing and makes repeated closes
		/// harmless.
		/// </summary>
		public static void CloseDebugOutputConnection()
		{
			if (ms_NetworkClient != null)
			{
				ms_NetworkClient.Close();
				ms_NetworkClient = null;
			}
		}

		/// <summary>
		/// Messages are dropped silently while no debug connection is open.
		/// </summary>
		public static void OutputDebug(string _msg)
		{
			if (ms_NetworkClient != null)
			{
				ms_NetworkClient.Send(_msg);
				ms_NetworkClient.FlushInput();
			}
		}

		void ms_accel_CurrentValueChanged(object sender, Microsoft.Devices.Sensors.SensorReadingEventArgs<Microsoft.Devices.Sensors.AccelerometerReading> e)
		{
			ms_accelX = e.SensorReading.Acceleration.X;
			ms_accelY = e.SensorReading.Acceleration.Y;
			ms_accelZ = e.SensorReading.Acceleration.Z;
		}


		// DIALOGS


		public static int showMessage(string _pCaption, string _msg, int _id)
		{
			// Returns 0 at once, before the dialog is shown; the real answer arrives later when
			// MessageDialogOK reports under the same id.
			ms_page.Dispatcher.BeginInvoke(() =>
			{
				// show UI for message dialog
				// message, id
				// call into SetResult when finished
				ms_page.MessageTitle.Text = _pCaption;
				ms_page.MessageBody.Text = _msg;
				// DialogID is shared by all dialogs, so only the most recently set id is reported
				// when any dialog button is pressed.
				ms_page.DialogID = _id;
				ms_page.MessageDialog.Visibility = Visibility.Visible;
			});
			return 0;
		}



		/// <summary>
		/// The prompt becomes the dialog title and the text box is pre-filled; the answer comes
		/// back through InputDialogOK or InputDialogCancel.
		/// </summary>
		public static void inputDialog(string _pCaption, string _pPrompt, string _pInitialValue, int _id)
		{
			ms_page.Dispatcher.BeginInvoke(() =>
			{
				ms_page.InputTitle.Text = _pPrompt;
				ms_page.InputTextBox.Text = _pInitialValue;
				ms_page.DialogID = _id;
				ms_page.InputDialog.Visibility = Visibility.Visible;
			});
		}

		/// <summary>
		/// Answered through QuestionDialogYes or QuestionDialogNo.
		/// </summary>
		public static void questionDialog(string _pCaption, string _pPrompt, int _id)
		{
			ms_page.Dispatcher.BeginInvoke(() =>
			{
				ms_page.QuestionTitle.Text = _pPrompt;
				ms_page.DialogID = _id;
				ms_page.QuestionDialog.Visibility = Visibility.Visible;
			});
		}

		/// <summary>
		/// Pre-fills both fields; the answer comes back through LoginDialogOK or LoginDialogCancel.
		/// </summary>
		public static void loginDialog(string _pUserName, string _pPassword, int _id)
		{
			ms_page.Dispatcher.BeginInvoke(() =>
			{
				ms_page.LoginUserName.Text = _pUserName;
				ms_page.LoginPassowrd.Text = _pPassword;
				ms_page.DialogID = _id;
				ms_page.LoginDialog.Visibility = Visibility.Visible;
			});
		}

		private void InputDialogCancel(object sender, RoutedEventArgs e)
		{
			//hide and send a cancel event back to C++
			m_d3dBackground.SetResult(DialogID, 0, string.Empty);
			InputDialog.Visibility = Visibility.Collapsed;
		}

		/// <summary>
		/// Reports status 1 with the text, while cancel reports 0 with an empty string, so OK with
		/// empty text can still be told apart from cancel.
		/// </summary>
		private void InputDialogOK(object sender, RoutedEventArgs e)
		{
			//hide and send feedback over to C++
			m_d3dBackground.SetResult(DialogID, 1, InputTextBox.Text);
			InputDialog.Visibility = Visibility.Collapsed;
		}

		/// <summary>
		/// Both the status and the string carry the answer: Yes sends 1 and "1", No sends 0 and
		/// "0".
		/// </summary>
		private void QuestionDialogYes(object sender, RoutedEventArgs e)
		{
			m_d3dBackground.SetResult(DialogID, 1, "1");
			QuestionDialog.Visibility = Visibility.Collapsed;
		}

		private void QuestionDialogNo(object sender, RoutedEventArgs e)
		{
			m_d3dBackground.SetResult(DialogID, 0, "0");
			QuestionDialog.Visibility = Visibility.Collapsed;
		}

		private void LoginDialogOK(object sender, RoutedEventArgs e)
		{
			// Packs name and password into one string joined by '#' and passes the name's length,
			// so the name is the first len characters and the '#' sits at index len. For example,
			// name "ab" and password "c#d" give 2 and "ab#c#d".
			m_d3dBackground.SetLoginResult(DialogID, LoginUserName.Text.Length, LoginUserName.Text + "#" + LoginPassowrd.Text);
			LoginDialog.Visibility = Visibility.Collapsed;
		}

		private void LoginDialogCancel(object sender, RoutedEventArgs e)
		{
			//hide and send a cancel event back to C++
			m_d3dBackground.SetLoginResult(DialogID, 0, string.Empty);
			LoginDialog.Visibility = Visibility.Collapsed;
		}

		private void MessageDialogOK(object sender, RoutedEventArgs e)
		{
			// The message dialog has only this path, so it always reports 1 and "OK".
			m_d3dBackground.SetResult(DialogID, 1, "OK");
			MessageDialog.Visibility = Visibility.Collapsed;
		}


		// orientation changed

		private void OrientationChanged(object sender, OrientationChangedEventArgs e)
		{
			// After forwarding the new orientation, the container of every created ad is hidden.
			// m_isVisible is left unchanged, so IsAdVisible keeps reporting the last value set
			// through SetAdVisible.
			m_d3dBackground.SetOrientation(TranslateOrientation(e.Orientation));

			//move all adverts to offscreen (prevents black lozenge effect when orientation changed)

			for (int i = 0; i < MAX_ADS; ++i)
			{
				if (m_ads[i] != null && m_ads[i].m_ad != null)
				{
					m_ads[i].m_ad_container.Visibility = Visibility.Collapsed;
				}
			}
		}

		//what WP8 defines as being an orientation and how the runner does it are quite different
		//so translate them into their equivalents.
		private int TranslateOrientation(PageOrientation _orientation)
		{
			// For example, PortraitUp gives 0x0004, while Landscape, which has no side, gives the
			// mask 0x0003.
			switch (_orientation)
			{
				case PageOrientation.None:
					return RUNNER_ORIENTATION_PORTRAIT;
				case PageOrientation.Portrait:
					return RUNNER_ORIENTATION_PORTRAIT;
				case PageOrientation.Landscape:		//ambiguous. WP8 doesnt specify left/right
					return RUNNER_ORIENTATION_LANDSCAPE;
				case PageOrientation.PortraitUp:
					return RUNNER_ORIENTATION_PORTRAIT_CORRECT;
				case PageOrientation.PortraitDown:
					return RUNNER_ORIENTATION_PORTRAIT_UPSIDE_DOWN;
				case PageOrientation.LandscapeLeft:
					return RUNNER_ORIENTATION_LANDSCAPE_LEFT;
				case PageOrientation.LandscapeRight:
					return RUNNER_ORIENTATION_LANDSCAPE_RIGHT;
			}

			// Values not listed fall back to the portrait mask 0x000C.
			return RUNNER_ORIENTATION_PORTRAIT;
		}


		// AUDIO


		static void SpawnAudioThread()
		{
			// Each call creates a new AudioThreadClass and thread and overwrites ms_AudioThread.
			AudioThreadClass AudioThreadObj = new AudioThreadClass();
			ms_AudioThread = new System.Threading.Thread(AudioThreadObj.AudioThreadWorker);
			ms_AudioThread.Start();
		}


		public static Direct3DBackground GetD3DBackground()
		{
			// Requires that the constructor has already set ms_page.
			return ms_page.m_d3dBackground;
		}


		// HTTP (new version)


		public void httpGet(string _url, int _id)
		{
			ms_page.Dispatcher.BeginInvoke(() =>
			{
				WebClient wc = new WebClient();
				wc.OpenReadCompleted += new OpenReadCompletedEventHandler(wc_OpenReadCompleted);
				// _id is passed as the user state and comes back as e.UserState, which tags the
				// result for the native side.
				wc.OpenReadAsync(new Uri(_url), _id);
			});
		}

		/// <summary>
		/// Status starts at 200. A WebException takes the response's status code, or 0 when no
		/// response exists, and leaves the bytes null. Otherwise the body is copied in 16K chunks:
		/// a 40000-byte body is read as 16384, 16384 and 7232 bytes, and a read of 0 ends the loop.
		/// </summary>
		void wc_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
		{
			byte[] bytesInStream = null;
			int status = 200;

			if (e.Error != null && e.Error.GetType().Name == "WebException")
			{
				// how to access the http status code:
				WebException webEx = (WebException)e.Error;
				HttpWebResponse response = (HttpWebResponse)webEx.Response;
				status = (response != null) ? (int)response.StatusCode : 0;
			}
			else
			{
				// retrieve result as a byte array
				byte[] buffer = new byte[16384]; //16K
				using (MemoryStream ms = new MemoryStream())
				{
					int read;
					while ((read = e.Result.Read(buffer, 0, buffer.Length)) > 0)
					{
						ms.Write(buffer, 0, read);
					}
					bytesInStream = ms.ToArray();
				}
			}
			// The bytes, which are null on a WebException, go back with the status and the
			// request's id.
			m_d3dBackground.SetHttpResult(bytesInStream, status, (int)e.UserState);
		}

		public void httpPost(string _url, string _post, int _id)
		{
			ms_page.Dispatcher.BeginInvoke(() =>
			{
				WebClient wc = new WebClient();
				wc.UploadStringCompleted += new UploadStringCompletedEventHandler(wc_UploadStringCompleted);
				// The body is sent as a string with the POST method; the completion is tagged with
				// _id.
				wc.UploadStringAsync(new Uri(_url), "POST", _post, _id);
			});
		}

		/// <summary>
		/// The status logic matches the GET handler. The reply is UTF-8 encoded only when there was
		/// no error at all, so any error leaves the bytes null, and an error other than a
		/// WebException keeps status 200.
		/// </summary>
		void wc_UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
		{
			byte[] bytesInStream = null;
			int status = 200;

			if (e.Error != null && e.Error.GetType().Name == "WebException")
			{
				// how to access the http status code:
				WebException webEx = (WebException)e.Error;
				HttpWebResponse response = (HttpWebResponse)webEx.Response;
				status = (response != null) ? (int)response.StatusCode : 0;
			}
			System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();

			if (e.Error == null)
			{
				bytesInStream = encoding.GetBytes(e.Result);
			}

			m_d3dBackground.SetHttpResult(bytesInStream, status, (int)e.UserState);
		}



		// Back Key Control

		protected override void OnBackKeyPress(CancelEventArgs e)
		{
			// CanQuit is asked after the press is reported. A false answer cancels the navigation
			// so the app stays open.
			base.OnBackKeyPress(e);
			m_d3dBackground.SetBackButtonPressed();
			if( m_d3dBackground.CanQuit() == false )
			{
				e.Cancel = true;
			}
		}

		public static void Quit()
		{
			// Closes the debug connection before Terminate ends the process.
			CloseDebugOutputConnection();
			Application.Current.Terminate();
		}


		// ADS

		private void InitAds()
		{
			// Every slot gets an AdInfo up front, so the slot null checks pass. A slot counts as
			// holding an ad only once its m_ad is set.
			m_ads = new AdInfo[MAX_ADS];
			for (int i = 0; i < MAX_ADS; ++i)
			{
				m_ads[i] = new AdInfo();
			}
		}

		/// <summary>
		/// 480 for XXL and text ads, 300 for XL ads, and 0 for any other type.
		/// </summary>
		public static int GetRawAdWidth(int _type)
		{
			int ret = 0;
			switch (_type)
			{
				case WP8_AD_TYPE_XXL_IMAGE:
					ret = 480;
					break;
				case WP8_AD_TYPE_XL_IMAGE:
					ret = 300;
					break;
				case WP8_AD_TYPE_TEXT:
					ret = 480;
					break;
			}

			return ret;
		}


		/// <summary>
		/// 80 for XXL and text ads, 50 for XL ads, and 0 for any other type.
		/// </summary>
		public static int GetRawAdHeight(int _type)
		{
			int ret = 0;
			switch (_type)
			{
				case WP8_AD_TYPE_XXL_IMAGE:
					ret = 80;
					break;
				case WP8_AD_TYPE_XL_IMAGE:
					ret = 50;
					break;
				case WP8_AD_TYPE_TEXT:
					ret = 80;
					break;
			}

			return ret;
		}

		public static void EnableAd(int _origX, int _origY, int _x, int _y, int _rotModifier, int _index)
		{
			if (_index < 0 || _index >= MAX_ADS)
			{
				return;
			}

			// MoveAd runs before SetAdVisible, so the ad is placed before it is shown; when both
			// are queued, they are queued in this order.
			MoveAd(_origX, _origY, _x, _y, _rotModifier, _index);
			SetAdVisible(_index, true);
		}

		public void AdErrorOccured(object sender, Microsoft.Advertising.AdErrorEventArgs e)
		{
		}
        
		/// <summary>
		/// Must run on the UI thread. It builds a collapsed Grid holding an AdControl sized for the
		/// type and adds it to DrawingSurfaceBackground, where it stays hidden until SetAdVisible.
		/// An exception is swallowed and leaves m_Initialised unset.
		/// </summary>
		public void CreateAdWork( string _appID, string _adUnitID, int _type, int _index)
		{
			try
			{
				AdInfo info = m_ads[_index]; 
                info.m_ad_container = new System.Windows.Controls.Grid();
                info.m_ad_container.Visibility = Visibility.Collapsed;

				info.m_ad =
					new Microsoft.Advertising.Mobile.UI.AdControl
					{
						ApplicationId = _appID,
						AdUnitId = _adUnitID,
						Width = GetRawAdWidth(_type),
						Height = GetRawAdHeight(_type),
						IsAutoRefreshEnabled = true,
						IsAutoCollapseEnabled = true,
						Visibility = Visibility.Visible
					};
                info.m_ad_container.Children.Add(info.m_ad);
                DrawingSurfaceBackground.Children.Add(info.m_ad_container);

				info.m_Initialised = true;
			}
			catch (Exception e)
			{
			}
		}

		public static void CreateAd(string _appID, string _adUnitID, int _type, int _index)
		{
			// Out-of-range indexes and slots that already hold an ad are ignored.
			if (_index < 0 || _index >= MAX_ADS)
			{
				return;
			}

			AdInfo info = MainPage.ms_page.m_ads[_index];
			if (info.m_ad != null)
			{
				return;
			}

			// The type is stored here because MoveAd and GetAdWidth read it.
			info.m_type = _type;
			info.m_posX = 0;
			info.m_posY = 0;

			// Runs the work directly on the UI thread and queues it from any other thread.
			if( System.Windows.Deployment.Current.Dispatcher.CheckAccess() )
			{
				ms_page.CreateAdWork(_appID, _adUnitID, _type, _index);
			}
			else
			{
				System.Windows.Deployment.Current.Dispatcher.BeginInvoke(() =>
				{
					ms_page.CreateAdWork(_appID, _adUnitID, _type, _index);
				});
			}
		}

        /// <summary>
        /// The matrix is applied to the AdControl, not its container; a slot without an ad is
        /// skipped, and exceptions are ignored.
        /// </summary>
        public void MoveAdWork( System.Windows.Media.Matrix _newMat, int _index )
        {
            try
            {
				AdInfo info = m_ads[_index];
                // set placeholder rendertransform

                MatrixTransform newTransform = new MatrixTransform();
                newTransform.Matrix = _newMat;

                // update transform of ad control
				if (info.m_ad != null)
				{
					info.m_ad.RenderTransform = newTransform;
				}
            }
            catch (Exception e)
            {
                // ignore exceptions...
            }
        }

		/// <summary>
		/// Records the positions and builds the matrix on the calling thread; only applying it is
		/// queued. The offset is the position plus half the raw size, so an XL ad (300x50) at
		/// (10,20) gets the offset (160,45).
		/// </summary>
		public static void MoveAd(int _origX, int _origY, int _x, int _y, int _rotModifier, int _index)
		{
			if (_index < 0 || _index >= MAX_ADS)
			{
				return;
			}

			if (MainPage.ms_page.m_ads[_index] == null)
			{
				return;
			}

			AdInfo info = MainPage.ms_page.m_ads[_index];


			info.m_origPosX = _origX;
			info.m_origPosY = _origY;
			info.m_posX = _x;
			info.m_posY = _y;
			Matrix newMat = new Matrix();
			//  matrix calculation...
			newMat = Matrix.Identity;
			// move to correct spot
			newMat.OffsetX = _x + GetRawAdWidth(info.m_type) * 0.5;
			newMat.OffsetY = _y + GetRawAdHeight(info.m_type) * 0.5;
			// rotate
			switch (_rotModifier)
			{
				case 0:
					newMat.M11 = 1.0;
					newMat.M12 = 0.0;
					newMat.M21 = 0.0;
					newMat.M22 = 1.0;
					break;
				case 1:
					newMat.M11 = 0;
					newMat.M12 = 1;
					newMat.M21 = -1;
					newMat.M22 = 0;
					break;
				case 2:
					newMat.M11 = -1;
					newMat.M12 = 0;
					newMat.M21 = 0;
					newMat.M22 = -1;
					break;
				case 3:
					newMat.M11 = 0;
					newMat.M12 = -1;
					newMat.M21 = 1;
					newMat.M22 = 0;
					break;
			}

			// update move marker
			if (System.Windows.Deployment.Current.Dispatcher.CheckAccess())
			{
				ms_page.MoveAdWork(newMat, _index);
			}
			else
			{
				System.Windows.Deployment.Current.Dispatcher.BeginInvoke(() =>
				{
					ms_page.MoveAdWork(newMat, _index);
				});
			}
		}

		/// <summary>
		/// Toggles the container, while the AdControl itself stays Visible; slots without an ad are
		/// skipped.
		/// </summary>
		public void SetAdVisibleWork(int _index, bool _isVisible)
		{
			try
			{
				if (MainPage.ms_page.m_ads[_index].m_ad != null)
				{
					if (_isVisible)
					{
						ms_page.m_ads[_index].m_ad_container.Visibility = Visibility.Visible;
					}
					else
					{
						ms_page.m_ads[_index].m_ad_container.Visibility = Visibility.Collapsed;
					}
				}
			}
			catch( Exception e )
			{
			}
		}

		public static void SetAdVisible(int _index, bool _isVisible)
		{
			if (_index < 0 || _index >= MAX_ADS)
			{
				return;
			}

			if (MainPage.ms_page.m_ads[_index] == null)
			{
				return;
			}

			// The requested state is stored right away, even before the queued work runs or an ad
			// exists.
			MainPage.ms_page.m_ads[_index].m_isVisible = _isVisible;

			if (System.Windows.Deployment.Current.Dispatcher.CheckAccess())
			{
				ms_page.SetAdVisibleWork(_index, _isVisible);
			}
			else
			{
				System.Windows.Deployment.Current.Dispatcher.BeginInvoke(() =>
				{
					ms_page.SetAdVisibleWork(_index, _isVisible);
				});
			}
		}

		/// <summary>
		/// Returns the requested flag, not the container's actual visibility.
		/// </summary>
		public static bool IsAdVisible(int _index)
		{
			if (_index < 0 || _index >= MAX_ADS)
			{
				return false;
			}

			if (MainPage.ms_page.m_ads[_index] == null)
			{
				return false;
			}

			return MainPage.ms_page.m_ads[_index].m_isVisible;
		}

		/// <summary>
		/// Returns the _origX last recorded by MoveAd, and 0 for an index out of range.
		/// </summary>
		public static int GetAdOrigPosX(int _index)
		{
			if (_index < 0 || _index >= MAX_ADS)
			{
				return 0;
			}

			return MainPage.ms_page.m_ads[_index].m_origPosX;
		}

		public static int GetAdOrigPosY(int _index)
		{
			if (_index < 0 || _index >= MAX_ADS)
			{
				return 0;
			}

			return MainPage.ms_page.m_ads[_index].m_origPosY;
		}

		/// <summary>
		/// Derived from the stored type, so an unknown type gives 0.
		/// </summary>
		public static int GetAdWidth( int _index )
		{
			if (_index < 0 || _index >= MAX_ADS)
			{
				return 0;
			}

			return GetRawAdWidth(MainPage.ms_page.m_ads[_index].m_type);
		}

		public static int GetAdHeight(int _index)
		{
			if (_index < 0 || _index >= MAX_ADS)
			{
				return 0;
			}

			return GetRawAdHeight(MainPage.ms_page.m_ads[_index].m_type);
		}

		public static int GetMaxAds()
		{
			return MAX_ADS;
		}

		// google analytics

		public static void CreateGoogleAnalyticsObject(string _propertyID)
		{
			// Only the first successful call creates the tracker and sends the "gamestart" page
			// view; later calls are ignored, even with a different property ID.
			if (System.Windows.Deployment.Current.Dispatcher.CheckAccess())
			{
				if (ms_GATracker == null)
				{
					ms_GATracker = new GoogleAnalyticsTracker.Tracker(_propertyID, "");
					ms_GATracker.ThrowOnErrors = true;
					ms_GATracker.TrackPageView("gamestart", "GameStart");
				}
			}
			else
			{
				System.Windows.Deployment.Current.Dispatcher.BeginInvoke(() =>
				{
					if (ms_GATracker == null)
					{
						ms_GATracker = new GoogleAnalyticsTracker.Tracker(_propertyID, "");
						ms_GATracker.ThrowOnErrors = true;
						ms_GATracker.TrackPageView("gamestart", "GameStart");
					}
				});
			}
		}

		/// <summary>
		/// Events are dropped until the tracker exists, and their category is always "GMEvent".
		/// </summary>
		public static void GA_LogEvent(string _actionID, string _label, int _value)
		{
			if (System.Windows.Deployment.Current.Dispatcher.CheckAccess())
			{
				if (ms_GATracker != null)
				{
					ms_GATracker.TrackEvent("GMEvent", _actionID, _label, _value);
				}
			}
			else
			{
				System.Windows.Deployment.Current.Dispatcher.BeginInvoke(() =>
				{
					if (ms_GATracker != null)
					{
						ms_GATracker.TrackEvent("GMEvent", _actionID, _label, _value);
					}
				});
			}
		}
    }
}
