/*
 * Reads data/openIds.csv, which is shared across users, splits it on commas and drops blank
 * entries. Any read failure gives an empty list.
 */
using System;
using System.IO;
using System.Linq;

namespace BrilaRa.Data
{
    public class OpenIds
    {
        public static System.Collections.Generic.List<string> LoadAllOpenIds()
        {
            try
            {
                return File.ReadAllText("data/openIds.csv").Split(',').Where(x => !string.IsNullOrWhiteSpace(x)).ToList();
            }
            catch (Exception)
            {
                return new System.Collections.Generic.List<string>();
            }
        }
    }
}
