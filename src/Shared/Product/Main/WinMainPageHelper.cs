#if WINDOWS_PHONE7
using System.Windows;
#endif
using WinPhoneRunnerAppComponent;
using Microsoft.Phone.BackgroundTransfer;
using Microsoft.Advertising.Mobile.UI;
using System.Windows.Controls;

using System.Runtime.Serialization.Json;

#if HAS_IAP
using System.Windows.Threading;
using Windows.ApplicationModel.Store;
using WinPhoneRunnerAppInterop;
#endif
using Color = System.Windows.Media.Color;
using Point = System.Windows.Point;

//
// Handle all the UI overlay elements
//

namespace WinPhoneRunnerAppInterop
{
    public class AdInfo
    {
        public Grid m_ad_container=null;
        public AdControl m_ad=null;

        public int m_origPosX = 0;
        public int m_origPosY = 0;
        public int m_posX;
        public int m_posY;
        public int m_type;

        public bool m_isVisible;
        public bool m_Initialised;

        public AdInfo()
        {
            m_isVisible=false;
            m_Initialised=false;
        }
    };
}
