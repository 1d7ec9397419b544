/*
 * Calls the account server: Post sends form-encoded data to AppContext.Host plus a relative path,
 * then checks the reply. Every failure stage, whether network, JSON parsing, a null result or
 * Success false, becomes a KnownException carrying a message for the user.
 */
namespace BrilaRa.Api {
  using System;
  using System.Collections.Generic;
  using System.Net;
  using System.Text;
  using Dtos;
  using Core;

  public class LorvavikApi {
    private static T Post<T>(string url, string data) where T : ApiResult {
      using (var wc = new WebClient()) {
        wc.Encoding = Encoding.UTF8;
        wc.Headers["Content-Type"] = "application/x-www-form-urlencoded";
        string responseText;
        try {
          responseText = wc.UploadString(BrilaRa.AppContext.Host + url, "POST", data);
        }
        catch (Exception ex) {
          throw new KnownException("网络错误，请重试。错误详情：\n" + ex.Message);
        }
        T result;
        try {
          result = Serializer.FromJson<T>(responseText);
        }
        catch (Exception ex) {
          throw new KnownException("数据格式错误，请联系星河公众号客服处理。错误详情：\n" + ex.Message);
        }
        if (result == null) {
          throw new KnownException("未知服务器错误，请重试或联系星河公众号客服处理");
        }
        if (!result.Success) {
          // The server's Message is shown when it is not blank; otherwise a generic text is used.
          throw new KnownException(string.IsNullOrWhiteSpace(result.Message) ? "未知错误，请重试或联系星河公众号客服处理" : result.Message);
        }
        return result;
      }
    }

    public static MpAccount GetLoginAk(string username, string password) {
      // Credentials are URL-encoded with HttpUtils.UrlEncode, so characters such as '&' or '='
      // cannot split the form fields.
      var json = Post<ApiResult<MpAccount>>("/mp/ApiTmSender/getLoginAk", "username=" + HttpUtils.UrlEncode(username) + "&password=" + HttpUtils.UrlEncode(password));
      return json.Value;
    }

    public static List<MessageConfig> GetAllMessageConfigs(string username, string password) {
      var json = Post<ApiResult<List<MessageConfig>>>("/mp/ApiTmSender/GetMessageConfigs", "username=" + HttpUtils.UrlEncode(username) + "&password=" + HttpUtils.UrlEncode(password));
      return json.Value;
    }
  }
}
