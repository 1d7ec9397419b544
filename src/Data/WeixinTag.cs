/*
 * Stores a user's tag list as JSON in data/<Username>/tags.json. LoadAll reads it and Save
 * overwrites it, both in UTF-8.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using BrilaRa.Api;

namespace BrilaRa.Data
{
    public class WeixinTag
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public WeixinTag()
        {

        }

        public WeixinTag(int id, string name)
        {
            Id = id;
            Name = name;
        }

        /// <summary>
        /// A missing or unreadable file gives an empty list, so callers never get null.
        /// </summary>
        public static List<WeixinTag> LoadAll()
        {
            try
            {
                return Serializer.FromJson<List<WeixinTag>>(File.ReadAllText("data/"+AppContext.Setting.Username+"/tags.json", Encoding.UTF8));
            }
            catch (Exception)
            {
                return new List<WeixinTag>();
            }
        }

        public static void Save(List<WeixinTag> list)
        {
            // Replaces the whole file with the given list.
            File.WriteAllText("data/" + AppContext.Setting.Username + "/tags.json", Serializer.ToJson(list), Encoding.UTF8);
        }
    }
}
