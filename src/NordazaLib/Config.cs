/*
 * Builds one shared settings object on the first GetInstance call: server values are kept in file
 * order, the token is kept, and lines with other keys or no '=' are skipped. IsValid needs at
 * least one server and a non-empty token.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace NordazaLib
{
    // Reads CONFIG_FILE: "key = value" lines, "server = host:port" once per server, and "token".
    public class Config
    {
        private static Config instance;
        private List<string> servers = new List<string>();
        private string token = "";

        public static Config GetInstance()
        {
            return instance ??= new Config();
        }

        private Config()
        {
            foreach (string line in File.ReadAllLines(NxPath.CONFIG_FILE))
            {
                // A count of 2 keeps any later '=' in the value, so "token = a=b" gives the key
                // "token" and the value "a=b".
                string[] kv = line.Split('=', 2, StringSplitOptions.TrimEntries);
                if (kv.Length == 2 && kv[0] == "server")
                {
                    servers.Add(kv[1]);
                }
                else if (kv.Length == 2 && kv[0] == "token")
                {
                    // A repeated token line replaces the earlier one.
                    token = kv[1];
                }
            }
        }

        public string[] GetServerArr()
        {
            return servers.ToArray();
        }

        public string GetToken()
        {
            return token;
        }

        public bool IsValid()
        {
            return servers.Count > 0 && token != "";
        }

        public override string ToString()
        {
            return "Config, Servers = " + string.Join(", ", servers) + ".";
        }
    }
}
