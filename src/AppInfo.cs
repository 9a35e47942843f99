/*
 * Reads the running assembly's version to build display strings, and builds the install folder
 * path and a timestamp for other classes. Every member is static and reads the assembly or the
 * environment again on each call.
 */
using System;
using System.Reflection;

namespace zalbenix
{
   public class AppInfo
    {
        public static string Version
        {
            get
            {
                return "Versão " + Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        public static string VersionShort
        {
            get
            {
                // The revision field is dropped.
                Version tempVersion = Assembly.GetExecutingAssembly().GetName().Version;
                return tempVersion.Major.ToString() + "." +   tempVersion.Minor.ToString() + "." + tempVersion.Build.ToString();
            }
        }
        public static string Build
        {
            get
            {
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        public static string ProgramFiles()
        {
            return Environment.GetEnvironmentVariable("ProgramFiles");
        }

        public static string ovpnPath()
        {
            // ZipProcess looks for 7z.exe under this folder.
            return ProgramFiles() + "\\OVPN Fenlebex";
        }

        public static string GetTimestamp()
        {
            // Two digits each for day, month, year, 24-hour hour, minute and second, in local
            // time: twelve characters with no separators.
            return DateTime.Now.ToString("ddMMyyHHmmss");
        }
    }
}
