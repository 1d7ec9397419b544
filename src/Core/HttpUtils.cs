namespace BrilaRa.Core {
  using System.Diagnostics.CodeAnalysis;
  using System.Text;

  public class HttpUtils {
    /// <summary>
    /// Http Url编码
    /// </summary>
    public static string UrlEncode(string str) {
      if (str == null) {
        return null;
      }
      Encoding encoding = Encoding.UTF8;
      return Encoding.ASCII.GetString(UrlEncodeToBytes(str, encoding));
    }

    /// <summary>
    /// Http Url编码
    /// </summary>
    public static byte[] UrlEncodeToBytes(string str, Encoding e) {
      if (str == null) {
        return null;
      }

      var bytes = e.GetBytes(str);
      return UrlEncode(bytes, 0, bytes.Length);
    }

    private static byte[] UrlEncode(byte[] bytes, int offset, int count) {
      var spaceCount = 0;
      var unsafeCharCount = 0;
      for (var i = 0; i < count; i++) {
        var ch = (char)bytes[(offset + i)];
        if (ch == ' ') {
          spaceCount++;
        }
        else {
          if (!IsUrlSafeChar(ch)) {
            unsafeCharCount++;
          }
        }
      }
      if (spaceCount == 0 && unsafeCharCount == 0) {
        return bytes;
      }
      var numArray = new byte[count + (unsafeCharCount * 2)];
      var index = 0;
      for (int i = 0; i < count; i++) {
        var b = bytes[offset + i];
        char ch2 = (char)b;
        if (IsUrlSafeChar(ch2)) {
          numArray[index++] = b;
        }
        else {
          if (ch2 == ' ') {
            numArray[index++] = 43;
          }
          else {
            numArray[index++] = 37;
            numArray[index++] = (byte)IntToHex(((byte)(b >> 4)) & 15);
            numArray[index++] = (byte)IntToHex(b & 15);
          }
        }
      }
      return numArray;
    }

    public static bool IsUrlSafeChar(char ch) {
      if ((((ch >= 'a') && (ch <= 'z')) || ((ch >= 'A') && (ch <= 'Z'))) || ((ch >= '0') && (ch <= '9'))) {
        return true;
      }
      switch (ch) {
        case '!':
        case '(':
        case ')':
        case '*':
        case '-':
        case '.':
        case '_':
          return true;
      }
      return false;
    }

    public static char IntToHex(int n) {
      if (n <= 9) {
        return (char)(n + 0x30);
      }
      return (char)((n - 10) + 0x61);
    }

    #region Decode

    private static char[] _htmlEntityEndingChars = new char[] { ';', '&' };

    /// <summary>
    /// Http Url解码
    /// </summary>
    public static string UrlDecode(string value) {
      if (value == null) {
        return null;
      }
      var encoding = Encoding.UTF8;
      var length = value.Length;
      var helper = new UrlDecoder(length, encoding);
      for (var i = 0; i < length; i++) {
        var ch = value[i];
        if (ch == '+') {
          ch = ' ';
        }
        else if (ch == '%' && ((i < (length - 2)))) {
          if (value[i + 1] == 'u' && i < length - 5) {
            int num3 = HexToInt(value[i + 2]);
            int num4 = HexToInt(value[i + 3]);
            int num5 = HexToInt(value[i + 4]);
            int num6 = HexToInt(value[i + 5]);
            if (((num3 >= 0) && (num4 >= 0)) && ((num5 >= 0) && (num6 >= 0))) {
              ch = (char)((((num3 << 12) | (num4 << 8)) | (num5 << 4)) | num6);
              i += 5;
              helper.AddChar(ch);
              continue;
            }
          }
          else {
            int num = HexToInt(value[i + 1]);
            int num2 = HexToInt(value[i + 2]);
            if ((num >= 0) && (num2 >= 0)) {
              var bytes = (byte)((num << 4) | num2);
              i += 2;
              helper.AddByte(bytes);
              continue;
            }
          }
        }
        if ((ch & 65408) == 0) {
          helper.AddByte((byte)ch);
        }
        else {
          helper.AddChar(ch);
        }
      }
      return helper.GetString();
    }

    public static int HexToInt(char h) {
      if ((h >= '0') && (h <= '9')) {
        return h - '0';
      }
      if ((h >= 'a') && (h <= 'f')) {
        return (h - 'a') + 10;
      }
      if ((h >= 'A') && (h <= 'F')) {
        return (h - 'A') + 10;
      }
      return -1;
    }

    #endregion
  }
}
