/*
 * Static helpers: the folder where downloaded resources are kept, MD5 digests as hex strings, and
 * byte counts turned into readable sizes.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace BaseFramework
{
    public class Util
    {
        /// <summary>Where downloaded resources live: persistentDataPath/AppName/.</summary>
        public static string DataPath
        {
            get
            {
                string path = Application.persistentDataPath + "/" + AppConst.AppName + "/";
                // Runs on every read, so the folder exists before any caller uses the path; it
                // does nothing when the folder is already there.
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string md5(string source)
        {
            // The string is hashed as its UTF-8 bytes.
            return md5Byte(Encoding.UTF8.GetBytes(source));
        }

        /// <summary>Lowercase hex, the form files.txt lists.</summary>
        public static string md5Byte(byte[] bytes)
        {
            using (MD5 md5 = MD5.Create())
            {
                return ToHex(md5.ComputeHash(bytes));
            }
        }

        public static string md5file(string file)
        {
            using (MD5 md5 = MD5.Create())
            using (FileStream fs = File.OpenRead(file))
            {
                return ToHex(md5.ComputeHash(fs));
            }
        }

        private static string ToHex(byte[] hash)
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in hash)
            {
                // Two lowercase hex digits per byte, so the 16-byte MD5 gives 32 characters.
                sb.Append(b.ToString("x2"));
            }
            return sb.ToString();
        }

        /// <summary>A byte count as B, KB or MB.</summary>
        public static string CountSize(long size)
        {
            // 1023 gives "1023B", 1536 gives "1.50KB" and 1048576 gives "1.00MB". The decimal
            // separator follows the current culture.
            if (size < 1024)
            {
                return size + "B";
            }
            if (size < 1024 * 1024)
            {
                return (size / 1024f).ToString("F2") + "KB";
            }
            return (size / 1024f / 1024f).ToString("F2") + "MB";
        }
    }
}
