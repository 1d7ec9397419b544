namespace BrilaRa.Api.Dtos {
  public class OpenIdListDto : ApiDtoBase {
    public int total { get; set; }

    public int count { get; set; }

    public OpenIdListDataDto data { get; set; }

    public string next_openid { get; set; }
  }

  public class OpenIdListDataDto {
    public string[] openid { get; set; }
  }
}
