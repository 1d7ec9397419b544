/*
 * Reply shape with a success flag and message, plus a typed Value.
 */
namespace BrilaRa.Api.Dtos {
  public class ApiResult {
    public bool Success { get; set; }

    public string Message { get; set; }
  }

  public class ApiResult<T> : ApiResult {
    public T Value { get; set; }
  }
}
