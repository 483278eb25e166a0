using System.IO;
using System.IO.IsolatedStorage;
using System.Text;

namespace Assist.IO
{
    /// <summary>
    /// 独立存储中的文件
    /// </summary>
    public static class File
    {
        public static void DeleteFile(string FilePath)
        {
            IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
            if (store.FileExists(FilePath))
                store.DeleteFile(FilePath);
        }

        internal static byte[] ReadBytes(string FilePath)
        {
            IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
            if (!store.FileExists(FilePath))
                return null;
            using (IsolatedStorageFileStream fs = store.OpenFile(FilePath, FileMode.Open, FileAccess.Read))
            using (MemoryStream ms = new MemoryStream())
            {
                fs.CopyTo(ms);
                return ms.ToArray();
            }
        }

        internal static void WriteBytes(string FilePath, byte[] Data)
        {
            IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
            string dir = Path.GetDirectoryName(FilePath);
            if (!string.IsNullOrEmpty(dir))
                store.CreateDirectory(dir);
            using (IsolatedStorageFileStream fs = store.CreateFile(FilePath))
                fs.Write(Data, 0, Data.Length);
        }

        internal static string ReadText(string FilePath)
        {
            byte[] data = ReadBytes(FilePath);
            return data == null ? null : Encoding.UTF8.GetString(data);
        }

        internal static void WriteText(string FilePath, string Text)
        {
            WriteBytes(FilePath, Encoding.UTF8.GetBytes(Text));
        }
    }

    /// <summary>
    /// 独立存储中的目录
    /// </summary>
    public static class Directory
    {
        /// <summary>
        /// 删除目录中的文件(不含子目录)
        /// </summary>
        public static void ClearDirFiles(string DirPath)
        {
            IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
            DirPath = DirPath.Trim('/');
            if (!store.DirectoryExists(DirPath))
                return;
            foreach (string name in store.GetFileNames(DirPath + "/*"))
                store.DeleteFile(DirPath + "/" + name);
        }

        /// <summary>
        /// 子目录名
        /// </summary>
        public static string[] GetDirName(string DirPath)
        {
            IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
            DirPath = DirPath.Trim('/');
            return store.DirectoryExists(DirPath) ? store.GetDirectoryNames(DirPath + "/*") : new string[0];
        }
    }
}
