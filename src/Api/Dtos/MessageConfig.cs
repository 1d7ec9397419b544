/*
 * A named message with its JSON payload and timestamps, labelled for display.
 */
namespace BrilaRa.Api.Dtos {
  using System;

  public class MessageConfig {
    public string Name { get; set; }

    public string JsonData { get; set; }

    public DateTime CreatedTime { get; set; }

    public DateTime? UpdatedTime { get; set; }

    public string DisplayName { get; set; }

    public void UpdateDisplayName() {
      // The date is UpdatedTime when set, otherwise CreatedTime, e.g. "[2020/01/31] Name".
      var time = UpdatedTime == null ? CreatedTime : UpdatedTime.Value;
      DisplayName = $"[{time.ToString("yyyy/MM/dd")}] {Name}";
    }
  }
}
