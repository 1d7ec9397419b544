/*
 * Batch user-info reply carrying a list of UserDto.
 */
namespace BrilaRa.Api.Dtos {
  using System.Collections.Generic;

  public class UserInfoListDto : ApiDtoBase {
    public List<UserDto> user_info_list { get; set; }
  }
}
