/*
 * Loads key=value lines once, on first use of the class, from hypervagent.properties in the
 * application's base directory, and answers lookups from that dictionary. Lines without '=' are
 * skipped, and Get returns an empty string for an unknown key.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace HyperV_Agent
{
    internal static class AppProperties
    {
        private static readonly string FileName;
        private static readonly Dictionary<string,string> Properties;
        static AppProperties()
        {
            // A missing file makes the static constructor throw, so every later use of the class
            // fails with a type initialization error.
            FileName = AppDomain.CurrentDomain.BaseDirectory+"\\hypervagent.properties";
            Properties = new Dictionary<string, string>();
            using (StreamReader sr = new StreamReader(FileName))
            {
                var line = sr.ReadLine();
                while(line!=null)
                {
                    // Only the first '=' splits, so a value may hold '='; a repeated key throws
                    // in Add.
                    var arr = line.Split(new[] { '=' }, 2);
                    if(arr.Length > 1)
                    {
                        Properties.Add(arr[0],arr[1]);
                    }
                    line = sr.ReadLine();
                }
            }
        }

        public static string Get(string propertyName)
        {
            return Properties.ContainsKey(propertyName)?Properties[propertyName]:"";
        }
    }
}
