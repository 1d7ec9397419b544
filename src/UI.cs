/*
 * Shared infrastructure for the client: configuration and login state in AppContext, a
 * message-only exception, a property-change base, thin Json.NET helpers and a date converter.
 * Setting persists the login form to data/settings.config. It encrypts the password and Ak on save
 * and decrypts them on load with the same key, so both sides must stay matched.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using Newtonsoft.Json;
using BrilaRa.Annotations;
using BrilaRa.Api.Dtos;
using BrilaRa.Core;

namespace BrilaRa
{
  /// <summary>
  /// Process-wide settings. Host, WeixinHost, MaxThreads and IgnoreNicknames are read once from the application
  /// config the first time the type is used. Account, Setting and AccessToken are set at login.
  /// </summary>
  public class AppContext
  {
    public static string Host
    {
      get;
    }

    public static string WeixinHost
    {
      get;
    }

    public static MpAccount Account { get; set; }

    public static Setting Setting { get; set; }

    public static string AccessToken { get; set; }

    public static int MaxThreads
    {
      get;
    }

    public static bool IgnoreNicknames
    {
      get;
    }

    static AppContext()
    {
      NameValueCollection appSettings = ConfigurationManager.AppSettings;
      AppContext.Host = appSettings["Host"];
      AppContext.WeixinHost = appSettings["WeixinHost"];
      // int.Parse throws if MaxThreads is missing or not a number, which makes the first use of
      // AppContext fail. IgnoreNicknames instead falls back to false.
      AppContext.MaxThreads = int.Parse(appSettings["MaxThreads"]);
      bool ignoreNicknames;
      if (bool.TryParse(appSettings["IgnoreNicknames"], out ignoreNicknames))
      {
        AppContext.IgnoreNicknames = ignoreNicknames;
        return;
      }
      AppContext.IgnoreNicknames = false;
    }
  }
  /// <summary>
  /// Carries a user-facing message; ValidateLogin throws it and shows its Message.
  /// </summary>
  public class KnownException : Exception
  {
    public KnownException(string message) : base(message)
    {
    }
  }
    public class NotifyEntity : INotifyPropertyChanged
    {
    public event PropertyChangedEventHandler PropertyChanged;

    [NotifyPropertyChangedInvocator]
    protected virtual void OnPropertyChanged(string propertyName)
    {
      // Copying the handler first means an unsubscribe between the null check and the call cannot
      // leave a null delegate to invoke.
      PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
      if (propertyChanged == null)
      {
        return;
      }
      propertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }
  }
    public class Serializer
    {
    public static T FromJson<T>(string value)
    {
      return JsonConvert.DeserializeObject<T>(value);
    }

    public static string ToJson(object obj)
    {
      return JsonConvert.SerializeObject(obj);
    }
  }
   /// <summary>
   /// Writes dates with DateTime.ToString under the current culture and reads them back with
   /// DateTime.Parse. CanConvert accepts every type, so the converter applies to whatever member it
   /// is attached to.
   /// </summary>
   public class MyDateConverter : JsonConverter
    {
    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
      writer.WriteValue(((DateTime)value).ToString());
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
      if (reader.Value == null)
      {
        return null;
      }
      DateTime dateTime = DateTime.Parse(reader.Value.ToString());
      // A parsed time whose hour is 16 is moved forward 8 hours; 16:30 becomes 00:30 of the next
      // day.
      if (dateTime.Hour == 16)
      {
        dateTime = dateTime.AddHours(8.0);
      }
      return dateTime;
    }

    public override bool CanConvert(Type objectType)
    {
      return true;
    }
  }
    public class Setting
    {
        public string Username { get; set; }

        public string Password { get; set; }

        public bool IsAppSecret { get; set; }

        public string Ak { get; set; }

        /// <summary>
        /// Returns null on any failure, such as a missing file, bad JSON or a value that does not
        /// decrypt, and the login form then stays empty.
        /// </summary>
        public static Setting Load()
        {
            try
            {
                Setting setting = Serializer.FromJson<Setting>(File.ReadAllText("data/settings.config"));
                setting.Password = Md5.Md5Decrypt(setting.Password, "SETTINGS_KEY_PLACEHOLDER");
                setting.Ak = Md5.Md5Decrypt(setting.Ak, "SETTINGS_KEY_PLACEHOLDER");
                return setting;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public void Save()
        {
            // Writes an anonymous object so only the encrypted password and Ak reach the file. The
            // key must match the one used in Load.
            File.WriteAllText("data/settings.config", Serializer.ToJson(new
            {
                Username = this.Username,
                Password = Md5.Md5Encrypt(this.Password, "SETTINGS_KEY_PLACEHOLDER"),
                Ak = Md5.Md5Encrypt(this.Ak, "SETTINGS_KEY_PLACEHOLDER"),
                IsAppSecret = this.IsAppSecret
            }));
            // Also makes a per-user folder under data named after Username.
            if (!Directory.Exists("data/" + this.Username))
            {
                Directory.CreateDirectory("data/" + this.Username);
            }
        }
    }
}
