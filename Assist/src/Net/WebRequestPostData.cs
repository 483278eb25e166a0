using System;
using System.Net;
using System.Text;

namespace Assist.Net
{
    /// <summary>
    /// 以表单方式POST数据
    /// </summary>
    public class WebRequestPostData
    {
        private readonly string Url;

        public WebRequestPostData(string Url)
        {
            this.Url = Url;
        }

        public void Post(string Data)
        {
            WebClient wc = new WebClient();
            wc.Encoding = Encoding.UTF8;
            wc.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
            wc.UploadStringAsync(new Uri(Url, UriKind.Absolute), "POST", Data);
        }
    }
}
