/*
 * Tag list reply; tags starts as an empty list rather than null.
 */
namespace BrilaRa.Api.Dtos {
  using System.Collections.Generic;

  public class TagResult : ApiDtoBase {
    public List<TagItemDto> tags { get; set; }

    public TagResult() {
      tags = new List<TagItemDto>();
    }
  }

  public class TagItemDto {
    public int id { get; set; }

    public string name { get; set; }

    public int count { get; set; }
  }
}
