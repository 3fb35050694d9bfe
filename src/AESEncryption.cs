/*
 * Encrypts and decrypts byte arrays with AES in ECB mode with PKCS7 padding. Each call builds a
 * new cipher from the UTF-8 bytes of the static key field, so the two methods share only that
 * field and no per-call IV.
 */
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;

public class AESEncryption
{

    /// <summary>  
    /// Encrypt  
    /// </summary>  
    public static byte[] AesEncrypt(byte[] str)
    {
        // An empty array returns null instead of a lone padding block, and a null array throws on
        // Length.
        if (str.Length == 0) return null;
        RijndaelManaged rm = new RijndaelManaged
        {
            Key = Encoding.UTF8.GetBytes(key),
            Mode = CipherMode.ECB,
            Padding = PaddingMode.PKCS7
        };

        ICryptoTransform cTransform = rm.CreateEncryptor();
        // PKCS7 always adds 1 to 16 bytes. For example, 5 bytes in become 16 bytes out, and 16
        // bytes in become 32.
        return cTransform.TransformFinalBlock(str, 0, str.Length);
    }

    /// <summary>  
    /// decrypt  
    /// </summary>  
    public static byte[] AesDecrypt(byte[] str)
    {
        if (str.Length == 0) return null;
        RijndaelManaged rm = new RijndaelManaged
        {
            Key = Encoding.UTF8.GetBytes(key),
            Mode = CipherMode.ECB,
            Padding = PaddingMode.PKCS7
        };

        ICryptoTransform cTransform = rm.CreateDecryptor();
        // The input must be whole 16-byte blocks made with the same key, or the padding check
        // fails and the call throws.
        return cTransform.TransformFinalBlock(str, 0, str.Length);

    }
    private static string key = "REPLACE_WITH_32_CHARACTER_KEY___";
}
