/*
 * Account name and AppId pair, returned by the login call.
 */
namespace BrilaRa.Api.Dtos {
  public class MpAccount {
    public string Name { get; set; }

    public string AppId { get; set; }
  }
}
