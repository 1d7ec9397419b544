/*
 * Wraps the WeChat endpoints under AppContext.WeixinHost, each passing the access token in the
 * query string. Every method returns a DTO derived from ApiDtoBase, so callers check IsSuccess or
 * GetError instead of catching exceptions for API-level errors.
 */
namespace BrilaRa.Api {
  using System.Collections.Generic;
  using System.Net;
  using System.Text;
  using Dtos;

  public class WeixinApi {
    #region 模板消息

    public static ApiDtoBase SendMessage(string jsonData, string accessToken) {
      var url = $"{AppContext.WeixinHost}/cgi-bin/message/template/send?access_token={accessToken}";
      using (var wc = new WebClient()) {
        wc.Headers.Add(HttpRequestHeader.KeepAlive, "false");
        var receiver = wc.UploadData(url, "POST", Encoding.UTF8.GetBytes(jsonData));
        // Only the error fields are read from the reply.
        return Serializer.FromJson<ApiDtoBase>(Encoding.UTF8.GetString(receiver));
      }
    }
    #endregion

    #region 获取用户 OpenId

    public static OpenIdListDto DownloadOpenIds(string nextOpenId, string accessToken) {
      // A blank nextOpenId requests the list from the start; otherwise it is appended as
      // next_openid.
      var url = $"{AppContext.WeixinHost}/cgi-bin/user/get?access_token={accessToken}{(string.IsNullOrWhiteSpace(nextOpenId) ? "" : "&next_openid=" + nextOpenId)}";
      return HttpHelper.GetApiDto<OpenIdListDto>(url);
    }
    #endregion

    #region 批量获取用户基本信息

    public static UserInfoListDto GetUserInfoList(
      List<string> openIds,
      string accessToken) {
      // The openids are wrapped into the request body, serialized to JSON and posted.
      var requestDto = GetUserInfoListRequest.From(openIds);
      var url = $"{AppContext.WeixinHost}/cgi-bin/user/info/batchget?access_token={accessToken}";
      var jsonData = Serializer.ToJson(requestDto);
      return HttpHelper.PostApiDto<UserInfoListDto>(url, jsonData);
    }
    #endregion

    #region 获取标签

    public static TagResult GetTags(string accessToken) {
      var url = $"{AppContext.WeixinHost}/cgi-bin/tags/get?access_token={accessToken}";
      return HttpHelper.GetApiDto<TagResult>(url);
    }
    #endregion

    #region 获取 Access Token

    public static AccessTokenDto GetAccessToken(string appId, string appSecret) {
      // appId and appSecret are placed into the query without URL encoding.
      var url = $"{AppContext.WeixinHost}/cgi-bin/token?grant_type=client_credential&appid={appId}&secret={appSecret}";
      return HttpHelper.GetApiDto<AccessTokenDto>(url);
    }
    #endregion
  }
}
