// Stand-in for the C++ runner component WinPhoneRunnerAppComponent (the game engine itself, not rebuilt here).
// Direct3DBackground keeps the ICPPInterface that the app hands it, so a driver can call the app as the
// runner does; each call the app makes into the runner is written as one line to standard output and kept
// in Calls for tests to read.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace WinPhoneRunnerAppComponent
{
    // the app's side as the runner sees it
    public interface ICSInterface
    {
    }

    // the services that the runner calls in the app
    public interface ICPPInterface
    {
        int CreateThread(int _pFunc, int _pPayload);
        void ShowMessage(string _caption, string _string, int _id);
        void SetTile_Common_Count(int _count);
        void SetTile_Common_Title(string _title);
        void SetTile_Flip_BackContent(string _content);
        void SetTile_Flip_BackContentWide(string _content);
        void SetTile_Flip_BackImage(string _localFilename);
        void SetTile_Flip_BackImageWide(string _localFilename);
        void SetTile_Flip_BackTitle(string _title);
        void SetTile_Flip_FrontImage(string _localFilename);
        void SetTile_Flip_FrontImageSmall(string _localFilename);
        void SetTile_Flip_FrontImageWide(string _localFilename);
        void SetTile_Iconic_BackgroundColour(int _r, int _g, int _b);
        void SetTile_Iconic_IconImage(string _localFilename);
        void SetTile_Iconic_SmallIconImage(string _localFilename);
        void SetTile_Iconic_WideContent(string _content, int _index);
        void SetTile_Cycle_CycleImages(string[] _localFilenames, int _numImages);
        void SetTile_Cycle_SmallBackgroundImage(string _localFilename);
        int Quit();
        void CreateAd(string _appID, string _adUnitID, int _type, int _index);
        void EnableAd(int _origX, int _origY, int _x, int _y, int _rotModifier, int _index);
        void MoveAd(int _origX, int _origY, int _x, int _y, int _rotModifier, int _index);
        void SetAdVisible(int _index, bool _isVisible);
        bool IsAdVisible(int _index);
        int GetAdOrigPosX(int _index);
        int GetAdOrigPosY(int _index);
        int GetAdWidth(int _index);
        int GetAdHeight(int _index);
        int GetMaxAds();
        int GetDeviceType();
        bool IsInEmulator();
        bool IsNetworkAvailable();
        bool IsBackgroundMusicPlaying();
        void UpdateXnaFrameworkDispatcher();
        double GetOSVersion();
        void ThreadSleep(int _time);
        void SetPowersaveEnable(bool _enable);
        void InputDialog(string _pCaption, string _pPrompt, string _pInitialValue, int _id);
        string GetLanguage();
        bool OpenURL(string _url);
        double GetAccelX();
        double GetAccelY();
        double GetAccelZ();
        float GetDPI();
        void HttpGet(string _url, int _id);
        void HttpPost(string _url, string _post, int _id);
        void Flurry_StartSession(string _apiKey);
        void Flurry_LogEvent(string _eventId);
        void Flurry_LogEventEx(string _eventId, bool _timed = false, int _numParams = 0, string[] paramStrings = null);
        void GA_StartSession(string _propertyID);
        void GA_LogEvent(string _actionID, string _label, int _value);
        void IAPActivate(bool _sandbox);
        void IAPAddProduct(string _productsJSON);
        void IAPProductListComplete();
        int IAPProductCount();
        string IAPStoreStatus();
        void IAPAcquire(int _listIndex);
        void IAPConsume(int _listIndex);
        bool IAPProductPurchased(int _listIndex);
        bool IAPProductDownloaded(int _listIndex);
        string IAPProductID(int _listIndex);
        string IAPProductStatus(int _listIndex);
        string IAPProductDetails(int _listIndex);
        string IAPProductFiles(int _listIndex);
        void LoginDialog(string _pUsername, string _pPassword, int _id);
        void QuestionDialog(string _pCaption, string _pPrompt, int _id);
        void InitialiseDebugOutputConnection(string _IPaddress, int _port);
        void CloseDebugOutputConnection();
        void OutputDebug(string _msg);
    }

    public class AudioInterface
    {
        public void ThreadFunction()
        {
            Direct3DBackground.Record("ThreadFunction");
        }
    }

    public class Direct3DBackground : ICSInterface
    {
        private static List<string> ms_calls = new List<string>();

        public Direct3DBackground(int _orientation)
        {
            Record("Direct3DBackground", _orientation);
        }

        // what the app handed in: the runner calls the app through it
        public ICPPInterface Interface { get; private set; }

        // the runner's answer to CanQuit
        public bool QuitAllowed { get; set; }

        public static List<string> Calls
        {
            get { lock (ms_calls) { return new List<string>(ms_calls); } }
        }

        public static void ClearCalls()
        {
            lock (ms_calls)
            {
                ms_calls.Clear();
            }
        }

        internal static void Record(string _name, params object[] _args)
        {
            string line = _name + "(" + string.Join(", ", _args) + ")";
            Console.WriteLine("runner: " + line);
            lock (ms_calls)
            {
                ms_calls.Add(line);
            }
        }

        public void SetInterface(ICPPInterface _interface)
        {
            Interface = _interface;
            Record("SetInterface", _interface.GetType().Name);
        }

        public object CreateContentProvider()
        {
            Record("CreateContentProvider");
            return this;
        }

        public void OnTouchPressed(int _x, int _y, int _id)
        {
            Record("OnTouchPressed", _x, _y, _id);
        }

        public void OnTouchMoved(int _x, int _y, int _id)
        {
            Record("OnTouchMoved", _x, _y, _id);
        }

        public void OnTouchReleased(int _x, int _y, int _id)
        {
            Record("OnTouchReleased", _x, _y, _id);
        }

        public void SetResult(int _id, int _status, string _text)
        {
            Record("SetResult", _id, _status, _text);
        }

        public void SetLoginResult(int _id, int _userNameLength, string _text)
        {
            Record("SetLoginResult", _id, _userNameLength, _text);
        }

        public void SetHttpResult(byte[] _data, int _status, int _id)
        {
            Record("SetHttpResult", _data == null ? "" : Encoding.UTF8.GetString(_data), _status, _id);
        }

        public void SetOrientation(int _orientation)
        {
            Record("SetOrientation", _orientation);
        }

        public void SetBackButtonPressed()
        {
            Record("SetBackButtonPressed");
        }

        public bool CanQuit()
        {
            Record("CanQuit");
            return QuitAllowed;
        }

        public void SetAppActivated(bool _activated)
        {
            Record("SetAppActivated", _activated);
        }

        public void SetAppObscured()
        {
            Record("SetAppObscured");
        }

        public void IAPEvent(int _index)
        {
            Record("IAPEvent", _index);
        }

        // expands the zip at _path into _localPath and lists what it held; a path that holds no file expands nothing
        public string ExpandCompressedFile(string _path, string _localPath)
        {
            Record("ExpandCompressedFile", _path, _localPath);
            List<string> files = new List<string>();
            if (File.Exists(_path))
            {
                using (ZipArchive zip = ZipFile.OpenRead(_path))
                {
                    zip.ExtractToDirectory(_localPath, true);
                    files.AddRange(zip.Entries.Select(entry => "\"" + entry.FullName + "\""));
                }
            }
            return "{\"files\":[" + string.Join(",", files) + "]}";
        }
    }
}
