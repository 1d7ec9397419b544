/*
 * Md5Encrypt and Md5Decrypt use TripleDES in ECB mode, not MD5 alone: the key string's UTF-8 bytes
 * are hashed with MD5 into a 16-byte TripleDES key. Encryption returns Base64 text, and decryption
 * reverses it, so both calls must use the same key string.
 */
namespace BrilaRa.Core {
  using System;
  using System.Security.Cryptography;
  using System.Text;

  public class Md5 {
    #region MD5

    //使用md5来加密生成16byte的key
    private static byte[] MakeMd5(byte[] original) {
      using (MD5 md5 = new MD5CryptoServiceProvider()) {
        return md5.ComputeHash(original);
      }
    }

    public static string Md5Encrypt(string input, string key = "YOUR_ENCRYPTION_KEY") {
      var bytes1 = Encoding.UTF8.GetBytes(input);
      var keyBytes = Encoding.UTF8.GetBytes(key);
      var resultBytes = new TripleDESCryptoServiceProvider()
      {
        Key = MakeMd5(keyBytes),
        Mode = CipherMode.ECB
      }.CreateEncryptor().TransformFinalBlock(bytes1, 0, bytes1.Length);
      // The output is Base64, so it can be stored as plain text.
      return Convert.ToBase64String(resultBytes);
    }

    public static string Md5Decrypt(string encodedString, string key = "YOUR_ENCRYPTION_KEY") {
      // Input that is not valid Base64 throws a FormatException here; a wrong key usually fails at
      // TransformFinalBlock when the padding does not check.
      var encodedStringBytes = Convert.FromBase64String(encodedString);
      var keyBytes = Encoding.UTF8.GetBytes(key);
      var resultBytes = new TripleDESCryptoServiceProvider()
      {
        Key = MakeMd5(keyBytes),
        Mode = CipherMode.ECB
      }.CreateDecryptor().TransformFinalBlock(encodedStringBytes, 0, encodedStringBytes.Length);
      return Encoding.UTF8.GetString(resultBytes);
    }

    #endregion
  }
}
