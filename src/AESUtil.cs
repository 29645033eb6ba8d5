/*
 * Encrypts and decrypts strings with Rijndael in CBC mode with PKCS7 padding, and carries the
 * ciphertext as Base64 text. Both methods normalise the password the same way, left-padding it
 * with '0' characters to exactly 16. They use its UTF-8 bytes as both key and IV, so text from
 * Encrypt decrypts only through Decrypt with the same password.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public class AESUtil
{
    /// <summary>
    /// 利用分享方式进行加密
    /// </summary>
    /// <param name="content">需要加密的分享的密文</param>
    /// <param name="password">需要加密二次校验的密码秘钥</param>
    /// <returns></returns>
    public static string Encrypt(string content, string password)
    {
        // Null or empty content returns an empty string before the password is looked at.
        if (string.IsNullOrEmpty(content))
        {
            return "";
        }
        
        // A password over 16 characters is rejected with an empty string, not truncated, and
        // callers cannot tell this apart from empty content.
        if (password.Length > 16)
        {
            return "";
        }
        else if (password.Length < 16)
        {
            int appendLen = 16 - password.Length;
            StringBuilder sbuilder = new StringBuilder();

            for (int i = 0; i < appendLen; i++)
            {
                sbuilder.Append("0");
            }

            // Padding goes on the left, so "abc" becomes "0000000000000abc".
            password = sbuilder.ToString() + password;
        }

        try
        {
            byte[] keyArray = Encoding.UTF8.GetBytes(password);
            byte[] toEncryptArray = Encoding.UTF8.GetBytes(content);

            RijndaelManaged rDel = new RijndaelManaged();
            rDel.Key = keyArray;
            rDel.Mode = CipherMode.CBC;
            rDel.Padding = PaddingMode.PKCS7;
            rDel.IV = keyArray;

            ICryptoTransform cTransform = rDel.CreateEncryptor();
            byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);

            return Convert.ToBase64String(resultArray, 0, resultArray.Length);

        }
        catch (Exception e)
        {
            // Any exception from the cipher is logged and turned into null, which differs from the
            // empty string returned by the input checks.
            Debug.LogError(e);

            return null;
        }
    }

    /// <summary>
    /// 利用秘钥进行解密
    /// </summary>
    /// <param name="content">秘钥的密文</param>
    /// <param name="password">秘钥进行构造用到的二次校验的密码</param>
    /// <returns></returns>
    public static string Decrypt(string content, string password)
    {
        if (string.IsNullOrEmpty(content))
        {
            return "";
        }

        if (password.Length > 16)
        {
            return "";
        }
        else if (password.Length < 16)
        {
            int appendLen = 16 - password.Length;
            StringBuilder sbuilder = new StringBuilder();

            for (int i = 0; i < appendLen; i++)
            {
                sbuilder.Append("0");
            }

            password = sbuilder.ToString() + password;
        }

        try
        {
            RijndaelManaged rDel = new RijndaelManaged();
            rDel.Mode = CipherMode.CBC;
            rDel.Padding = PaddingMode.PKCS7;
            rDel.KeySize = 128;
            rDel.BlockSize = 128;
            // Text that is not valid Base64 throws here and ends in the catch, so the method
            // returns null.
            byte[] toDecryptArray = Convert.FromBase64String(content);
            byte[] keyArray = Encoding.UTF8.GetBytes(password);
            // The key is copied into a fixed 16-byte array, and longer UTF-8 byte sequences are
            // truncated so that it matches the 128-bit KeySize set above.
            byte[] arrByteNew = new byte[16];
            int n = keyArray.Length;
            if (n > arrByteNew.Length) { n = arrByteNew.Length; }
            Array.Copy(keyArray, arrByteNew, n);
            rDel.Key = arrByteNew;
            rDel.IV = Encoding.UTF8.GetBytes(password);
            ICryptoTransform cTransform = rDel.CreateDecryptor();
            byte[] resultArray = cTransform.TransformFinalBlock(toDecryptArray, 0, toDecryptArray.Length);

            return Encoding.UTF8.GetString(resultArray);

        }
        catch (Exception e)
        {
            Debug.LogError(e);

            return null;
        }
    }
}
