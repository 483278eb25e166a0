using System;
using System.Globalization;
using System.Windows.Media;

namespace Assist
{
    public static class Common
    {
        /// <summary>
        /// "AARRGGBB", "#RRGGBB" 或 "#AARRGGBB" 转为颜色, 无透明度时为不透明
        /// </summary>
        public static Color GetColorByString(string ColorString)
        {
            string hex = ColorString.TrimStart('#');
            uint argb = uint.Parse(hex, NumberStyles.HexNumber);
            if (hex.Length == 6)
                argb |= 0xFF000000;
            return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
        }
    }

    public static class Debug
    {
        public static void Trace(string Message)
        {
            System.Diagnostics.Debug.WriteLine(Message);
        }

        public static void TraceFormat(string Format, params object[] Args)
        {
            System.Diagnostics.Debug.WriteLine(string.Format(Format, Args));
        }
    }

    /// <summary>
    /// 设备信息
    /// </summary>
    public static class Info
    {
        public static string GetDriverID
        {
            get { return Convert.ToBase64String((byte[])Microsoft.Phone.Info.DeviceExtendedProperties.GetValue("DeviceUniqueId")); }
        }

        public static string Manufacturer
        {
            get { return (string)Microsoft.Phone.Info.DeviceExtendedProperties.GetValue("DeviceManufacturer"); }
        }

        public static string DeviceName
        {
            get { return (string)Microsoft.Phone.Info.DeviceExtendedProperties.GetValue("DeviceName"); }
        }

        public static string OperatingSystem
        {
            get { return Environment.OSVersion.ToString(); }
        }
    }
}
