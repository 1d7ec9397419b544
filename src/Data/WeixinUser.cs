/*
 * Keeps a user's follower records as JSON in data/<Username>/users.json. LoadAll hands back a
 * cleaned list and Save overwrites the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BrilaRa.Api;

namespace BrilaRa.Data
{
    public class WeixinUser
    {
        public string Id { get; set; }

        public List<int> TagIds { get; set; }

        public string Name { get; set; }

        public string Region { get; set; }

        public WeixinUser()
        {

        }

        /// <summary>
        /// The Name placeholder is the openId's last 10 characters. An openId shorter than 10
        /// characters makes Substring throw.
        /// </summary>
        public WeixinUser(string openId)
        {
            Id = openId;
            TagIds = new List<int>();
            Name = openId.Substring(openId.Length - 10);
            Region = "";
        }

        public static List<WeixinUser> LoadAll()
        {
            try
            {
                // Null entries are dropped before the list is returned.
                var users = Serializer.FromJson<List<WeixinUser>>(File.ReadAllText("data/"+AppContext.Setting.Username+"/users.json", Encoding.UTF8)).Where(x=>x!=null).ToList();
                
                users.ForEach(x=>
                {
                    // A null TagIds is replaced with an empty list, so callers can read or add
                    // tags without a null check.
                    if (x.TagIds == null)
                    {
                        x.TagIds = new List<int>();
                    }
                });
                return users;
            }
            catch (Exception)
            {
                // Any read or parse failure yields an empty list.
                return new List<WeixinUser>();
            }
        }


        public static void Save(List<WeixinUser> list)
        {
            File.WriteAllText("data/" + AppContext.Setting.Username + "/users.json", Serializer.ToJson(list), Encoding.UTF8);
        }
    }
}
