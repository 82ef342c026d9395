/*
 * Static helpers that find the application's base directory and read the users.txt properties file
 * in it.
 */
using System.IO;
using System.Collections;
using Garrevik.Handy.Util;
using System.Reflection;

namespace Garrevik.Handy.Util
{
    public class Config
    {
        public static bool HasTickerUsers()
        {
            return File.Exists(Config.GetBaseDir() + "\\users.txt");
        }

        /// <summary>
        /// Returns an empty table when users.txt is absent. Otherwise the table comes from
        /// Properties.Load.
        /// </summary>
        public static Hashtable GetTickerUsers()
        {
            Hashtable users = new Hashtable();
            if (!Config.HasTickerUsers())
            {
                return users;
            }

            using (FileStream stream = new FileStream(Config.GetBaseDir() + "\\users.txt", FileMode.Open))
            {
                users = Properties.Load(stream);
            }
            return users;
        }

        public static string GetBaseDir()
        {
            // Converts the calling assembly's CodeBase URI to a local path and returns the folder
            // that contains it.
            return Path.GetDirectoryName(new System.Uri(Assembly.GetCallingAssembly().GetName().CodeBase).LocalPath);
        }
    }
}
