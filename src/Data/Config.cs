using IniParser;
using IniParser.Model;
using System;
using System.IO;

namespace RestoreData_WPF.Data
{
    /// <summary>
    /// Reads values from config.ini in the executable's folder, whatever the process's current
    /// directory is.
    /// </summary>
    class Config
    {
        private string filePath;
        private FileIniDataParser parser;
        private IniData data;
        public IniData Data => data;

        private string fileName = @"config.ini";

        /// <summary>
        /// READ AND LOAD FILE INI INTO PROGRAM
        /// </summary>
        public Config()
        {
            // The application base directory, not Environment.CurrentDirectory, which differs
            // when started from a shortcut or another program.
            this.filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, this.fileName);
            this.parser = new FileIniDataParser();
            this.data = parser.ReadFile(this.filePath);
        }


        /// <summary>
        /// <para>GET STRING</para>
        /// </summary>
        /// <param name="category"></param>
        /// <param name="key"></param>
        /// <returns><see cref="string"/></returns>
        public static string GetString(string category, string key)
        {
            // Every getter builds a new Config and rereads the file from disk, so each call
            // reflects edits made since the last one and costs a full parse.
            var ini = new Config();
            // A missing section or key yields null here, so GetString returns null rather than
            // throwing.
            return ini.Data[category][key];
        }

        /// <summary>
        /// <para>GET INT</para>
        /// </summary>
        /// <param name="category"></param>
        /// <param name="key"></param>
        /// <returns><see cref="int"/></returns>
        public static int GetInt(string category, string key)
        {
            var ini = new Config();
            var data = ini.Data[category][key];
            // int.Parse throws on null, empty or non-numeric text and on values outside the int
            // range.
            return int.Parse(data);
        }

        /// <summary>
        /// <para>GET BOOLEAN</para>
        /// </summary>
        /// <param name="category"></param>
        /// <param name="key"></param>
        /// <returns><see cref="bool"/></returns>
        public static bool GetBool(string category, string key)
        {
            var ini = new Config();
            var data = ini.Data[category][key];
            // bool.Parse accepts only "True" or "False" in any case, with surrounding whitespace;
            // "1" or "yes" throws.
            return bool.Parse(data);
        }

        /// <summary>
        /// <para>GET DOUBLE</para>
        /// </summary>
        /// <param name="category"></param>
        /// <param name="key"></param>
        /// <returns><see cref="double"/></returns>
        public static double GetDouble(string category, string key)
        {
            var ini = new Config();
            var data = ini.Data[category][key];
            // Parsing uses the current culture, so a decimal separator written for another locale
            // can fail or change the value.
            return double.Parse(data);
        }

        /// <summary>
        /// <para>GET DECIMAL</para>
        /// </summary>
        /// <param name="category"></param>
        /// <param name="key"></param>
        /// <returns><see cref="decimal"/></returns>
        public static decimal GetDecimal(string category, string key)
        {
            var ini = new Config();
            var data = ini.Data[category][key];
            return decimal.Parse(data);
        }

        /// <summary>
        /// <para>GET UNSIGNED SHORT</para>
        /// </summary>
        /// <param name="category"></param>
        /// <param name="key"></param>
        /// <returns><see cref="ushort"/></returns>
        public static ushort GetUshort(string category, string key)
        {
            var ini = new Config();
            var data = ini.Data[category][key];
            // Values above 65535 or below zero throw an OverflowException.
            return ushort.Parse(data);
        }
    }
}
