/*
 * Builds the batch user-info request body, one item per openid.
 */
namespace BrilaRa.Api.Dtos {
  using System.Collections.Generic;
  using System.Linq;

  public class GetUserInfoListRequest {
    public GetUserInfoListRequestItem[] user_list { get; set; }

    /// <summary>
    /// Each openid gets lang "zh_CN"; an empty list gives an empty user_list array, and a null list
    /// throws.
    /// </summary>
    public static GetUserInfoListRequest From(List<string> openIds) {
      return new GetUserInfoListRequest()
      {
        user_list = openIds.Select(x => new GetUserInfoListRequestItem()
        {
          openid = x,
          lang = "zh_CN"
        }).ToArray()
      };
    }
  }

  public class GetUserInfoListRequestItem {
    public string openid { get; set; }

    public string lang { get; set; }
  }
}
