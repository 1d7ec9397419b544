/*
 * Holds a token reply; its expiry counts Expires_In seconds from when this object was created, on
 * the local clock.
 */
namespace BrilaRa.Api.Dtos {
  using System;

  public class AccessTokenDto : ApiDtoBase {
    public string Access_Token { get; set; }

    public int Expires_In { get; set; }

    public DateTime CreatedTime { get; set; }

    public AccessTokenDto() {
      CreatedTime = DateTime.Now;
    }

    /// <summary>
    /// True within the last five minutes of the token's life: created at 10:00 with Expires_In
    /// 7200, it turns true just after 11:55.
    /// </summary>
    public bool NeedToRefresh() {
      var time = DateTime.Now.AddMinutes(5);
      return CreatedTime.AddSeconds(Expires_In) < time;
    }

    public DateTime GetExpireTime() {
      return CreatedTime.AddSeconds(Expires_In);
    }
  }
}
