namespace BrilaRa.Api.Dtos {
  using System.Collections.Generic;
  using System.Linq;

  public class OpenIdListDto : ApiDtoBase {
    public int total { get; set; }

    public int count { get; set; }

    public OpenIdListDataDto data { get; set; }

    /// <summary>
    /// Pass back to WeixinApi.DownloadOpenIds to fetch the following page.
    /// </summary>
    public string next_openid { get; set; }
  }

  public class OpenIdListDataDto {
    public string[] openid { get; set; }
  }

  /// <summary>
  /// One user of the batch user info reply. An unsubscribed user carries the openid alone.
  /// </summary>
  public class UserDto {
    public int subscribe { get; set; }

    public string openid { get; set; }

    public string nickname { get; set; }

    public List<int> tagid_list { get; set; }

    public string country { get; set; }

    public string province { get; set; }

    public string city { get; set; }

    /// <summary>
    /// Returns null for a user who has unsubscribed.
    /// </summary>
    public Data.WeixinUser ToWeixinUser() {
      if (subscribe == 0) {
        return null;
      }
      // TagIds is never null. Region joins only the non-empty parts: "A", "", "C" gives "A C".
      return new Data.WeixinUser()
      {
        Id = openid,
        Name = nickname,
        TagIds = tagid_list ?? new List<int>(),
        Region = string.Join(" ", new[] { country, province, city }.Where(x => !string.IsNullOrEmpty(x)))
      };
    }
  }
}
