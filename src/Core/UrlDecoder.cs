namespace BrilaRa.Core {
  using System.Collections.Generic;
  using System.Text;

  /// <summary>
  /// Collects the decoded chars and bytes of a url in order. Bytes waiting when a char comes, or at
  /// GetString, are decoded with the given encoding.
  /// </summary>
  public class UrlDecoder {
    private readonly StringBuilder _chars;
    private readonly List<byte> _bytes;
    private readonly Encoding _encoding;

    public UrlDecoder(int bufferSize, Encoding encoding) {
      _chars = new StringBuilder(bufferSize);
      _bytes = new List<byte>(bufferSize);
      _encoding = encoding;
    }

    public void AddByte(byte b) {
      _bytes.Add(b);
    }

    public void AddChar(char ch) {
      FlushBytes();
      _chars.Append(ch);
    }

    public string GetString() {
      FlushBytes();
      return _chars.ToString();
    }

    private void FlushBytes() {
      if (_bytes.Count > 0) {
        _chars.Append(_encoding.GetString(_bytes.ToArray()));
        _bytes.Clear();
      }
    }
  }
}
