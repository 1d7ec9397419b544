/*
 * URL-encodes and URL-decodes strings using UTF-8. Encoding runs two passes over the UTF-8 bytes:
 * the first counts spaces and unsafe bytes to size the output, and the second writes it. Decoding
 * walks the string, turning '+', %XX and %uXXXX escapes into bytes or characters and feeding them
 * to a UrlDecoder, which builds the result.
 */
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
      // The encoded bytes are pure ASCII, so decoding them with ASCII gives the text unchanged.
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
        // Bytes of 128 and above become characters 128–255, which are never URL-safe, so every
        // non-ASCII UTF-8 byte is escaped.
        var ch = (char)bytes[offset + i];
        if (ch == ' ') {
          spaceCount++;
        }
        else {
          if (!IsUrlSafeChar(ch)) {
            unsafeCharCount++;
          }
        }
      }
      // When nothing needs escaping, the input array itself is returned.
      if (spaceCount == 0 && unsafeCharCount == 0) {
        return bytes;
      }
      // Each unsafe byte grows from one to three bytes, while a space stays one byte as '+'; "a
      // b/" has one unsafe byte, so 4 + 2 = 6 bytes: "a+b%2f".
      var encoded = new byte[count + (unsafeCharCount * 2)];
      var index = 0;
      for (int i = 0; i < count; i++) {
        var b = bytes[offset + i];
        char ch = (char)b;
        if (IsUrlSafeChar(ch)) {
          encoded[index++] = b;
        }
        else {
          if (ch == ' ') {
            encoded[index++] = 43;
          }
          else {
            encoded[index++] = 37;
            // High nibble then low nibble, in lower-case hex: é is C3 A9 in UTF-8 and becomes
            // "%c3%a9".
            encoded[index++] = (byte)IntToHex((b >> 4) & 15);
            encoded[index++] = (byte)IntToHex(b & 15);
          }
        }
      }
      return encoded;
    }

    public static bool IsUrlSafeChar(char ch) {
      // Safe characters are the ASCII letters and digits and ! ( ) * - . _; everything else is
      // escaped.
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
        // 0–9 map to '0'–'9', and 10–15 map to 'a'–'f'.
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
      var decoder = new UrlDecoder(length, encoding);
      for (var i = 0; i < length; i++) {
        var ch = value[i];
        if (ch == '+') {
          ch = ' ';
        }
        else if (ch == '%' && ((i < (length - 2)))) {
          // "%u4e2d" needs four hex digits after the 'u' and yields the single UTF-16 character
          // 0x4e2d.
          if (value[i + 1] == 'u' && i < length - 5) {
            int digit1 = HexToInt(value[i + 2]);
            int digit2 = HexToInt(value[i + 3]);
            int digit3 = HexToInt(value[i + 4]);
            int digit4 = HexToInt(value[i + 5]);
            if (((digit1 >= 0) && (digit2 >= 0)) && ((digit3 >= 0) && (digit4 >= 0))) {
              ch = (char)((((digit1 << 12) | (digit2 << 8)) | (digit3 << 4)) | digit4);
              i += 5;
              decoder.AddChar(ch);
              continue;
            }
          }
          else {
            int high = HexToInt(value[i + 1]);
            int low = HexToInt(value[i + 2]);
            if ((high >= 0) && (low >= 0)) {
              // "%41" gives high 4, low 1, which is byte 0x41; the byte goes to the decoder rather
              // than becoming a character directly, so multi-byte UTF-8 runs such as "%c3%a9" can
              // be decoded together.
              var b = (byte)((high << 4) | low);
              i += 2;
              decoder.AddByte(b);
              continue;
            }
          }
        }
        // The mask clears the low seven bits, so characters below 128 go in as bytes and the rest
        // as characters; an invalid escape falls through to this point with its '%' kept
        // literally.
        if ((ch & 65408) == 0) {
          decoder.AddByte((byte)ch);
        }
        else {
          decoder.AddChar(ch);
        }
      }
      return decoder.GetString();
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
      // -1 marks a non-hex character, and the escape checks above test for it.
      return -1;
    }

    #endregion
  }
}
