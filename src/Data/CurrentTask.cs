/*
 * Holds the progress of one send task and stores it as JSON in data/<Username>/task.json, where
 * Username comes from AppContext.Setting. LoadLast, Save and Delete all use that path, so a user
 * has at most one saved task.
 */
using System;
using System.IO;
using System.Text;
using BrilaRa.Api;

namespace BrilaRa.Data
{
    public class CurrentTask
    {
        public string TemplateName { get; set; }

        public string TemplateJson { get; set; }

        public DateTime StartedTime { get; set; }

        public int TagId { get; set; }

        public int Success { get; set; }

        public int Error { get; set; }

        public int Total { get; set; }

        /// <summary>
        /// Derived as Total minus Success minus Error, so with Total 100, Success 60 and Error 5 it
        /// gives 35.
        /// </summary>
        public int Rest { get { return Total - Success-Error; } }

        public int Threads { get; set; }

        public static CurrentTask LoadLast()
        {
            try
            {
                return Serializer.FromJson<CurrentTask>(
                    File.ReadAllText("data/" + AppContext.Setting.Username + "/task.json", Encoding.UTF8));
            }
            catch (Exception)
            {
                // Any failure, such as a missing file or unreadable JSON, yields null instead of
                // an exception.
                return null;
            }
        }

        public static void Delete()
        {
            try
            {
                File.Delete("data/" + AppContext.Setting.Username + "/task.json");
            }
            catch (Exception)
            {

            }
        }

        public string GetProgressText()
        {
            // With Success 60, Error 5 and Total 100 this gives "65/100（失败：5）".
            return $"{Success + Error}/{Total}（失败：{Error}）";
        }

        public void Save()
        {
            // File.WriteAllText does not create the user folder, so this throws if it is missing.
            File.WriteAllText("data/" + AppContext.Setting.Username + "/task.json", Serializer.ToJson(this));
        }
    }
}
