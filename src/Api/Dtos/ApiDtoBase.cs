/*
 * Base for API replies: ErrCode 0 counts as success, and other codes map to messages for the user.
 */
namespace BrilaRa.Api.Dtos {
  public class ApiDtoBase {
    public int ErrCode { get; set; }

    public string ErrMsg { get; set; }

    public virtual bool IsSuccess() {
      return ErrCode == 0;
    }

    public string GetError() {
      if (ErrCode == 40001) {
        // For 40001 the message depends on AppContext.Setting.IsAppSecret.
        if (!AppContext.Setting.IsAppSecret) {
          return "Access Token 输入错误或已过期（每个Access Token最长有效期为2小时），请退出程序后使用最新的Access Token重新登陆";
        }
        return "AppSecret 输入错误，或者未设置白名单IP，请退出程序后重新登陆";
      }
      if (ErrCode == 40125) {
        return "AppSecret 输入错误";
      }
      return ErrMsg;
    }

    public bool IsInvalidIp() {
      return ErrCode == 40164;
    }

    public string GetInvalidIp() {
      var rest = ErrMsg.Substring("invalid ip".Length);
      var ip = rest.Substring(0, rest.IndexOf("ipv6"));
      return ip.Trim();
    }
  }
}
