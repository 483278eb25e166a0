using Microsoft.Phone.Net.NetworkInformation;

namespace Assist.Net
{
    /// <summary>
    /// 手机的网络状态
    /// </summary>
    public static class NetworkStatus
    {
        public static bool HasNetwork
        {
            get { return NetworkInterface.GetIsNetworkAvailable(); }
        }

        /// <summary>
        /// 此刻的网络状态, 用于点击前的检查
        /// </summary>
        public static bool NowHasNetwork
        {
            get { return NetworkInterface.GetIsNetworkAvailable(); }
        }
    }
}
