/*
 * Sends HTTP requests through WebClient and deserializes the JSON reply body into a DTO type.
 */
namespace BrilaRa.Api {
  using System.Net;
  using System.Text;
  using Dtos;

  public class HttpHelper {
    public static T PostApiDto<T>(string url, string json, bool throwException = true) where T : ApiDtoBase {
      using (var wc = new WebClient()) {
        wc.Headers.Add(HttpRequestHeader.KeepAlive, "false");
        // A null json sends an empty body; the body and the reply are both handled as UTF-8 bytes.
        var receiver = wc.UploadData(url, "POST", Encoding.UTF8.GetBytes(json ?? string.Empty));
        var result = Serializer.FromJson<T>(Encoding.UTF8.GetString(receiver));
        return result;
      }
    }

    public static string DownloadString(string url) {
      using (var wc = new WebClient()) {
        // Set before downloading so the reply is decoded as UTF-8.
        wc.Encoding = Encoding.UTF8;
        var str = wc.DownloadString(url);
        return str;
      }
    }

    public static T GetApiDto<T>(string url) where T : ApiDtoBase {
      var str = DownloadString(url);
      return Serializer.FromJson<T>(str);
    }
  }
}
