using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Assist.Net
{
    public static class URL
    {
        /// <summary>
        /// 缓存文件名: 目录加上URL的MD5; IgnoreParameter指定的参数(如每次登录都会变的sid)不计入
        /// </summary>
        public static string UrlToMD5FileName(string CacheDir, string Url, string IgnoreParameter = null)
        {
            string[] parts = Url.Split(new[] { '?' }, 2);
            if (IgnoreParameter != null && parts.Length == 2)
                Url = parts[0] + "?" + string.Join("&", parts[1].Split('&').Where(p => p.Split('=')[0] != IgnoreParameter));
            using (MD5 md5 = MD5.Create())
            {
                string hash = string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(Url)).Select(b => b.ToString("x2")));
                return CacheDir.Trim('/') + "/" + hash;
            }
        }
    }
}
