/*
 * One send outcome as a timestamped, single-line display string.
 */
namespace BrilaRa.Api.Dtos {
  using System;
  using Data;

  public class SendLog {
    public bool Success { get; }

    public string Name { get; }

    public SendLog(WeixinUser user, string error) {
      // A null error means success; otherwise the error text follows the failure marker.
      Success = error == null;
      Name = "[" + DateTime.Now.ToString("HH:mm:ss") + "] " + user.Name + " -> " + (error == null ? "成功" :  ( "失败：" + error));
    }
  }
}
