using System;
using System.IO;
using RestoreData_WPF.Data;
using Xunit;

namespace RestoreData_WPF.Tests
{
    // Config reads config.ini from the current directory, so these tests share one class and
    // never run in parallel with each other.
    public class ConfigTests
    {
        private static void UseConfig(string text)
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "config.ini"), text);
            Environment.CurrentDirectory = folder;
        }

        [Fact]
        public void ShippedConfig_GivesDatabaseAndServer()
        {
            Environment.CurrentDirectory = AppContext.BaseDirectory;

            Assert.Equal("RestoreData", Config.GetString("Database", "Database"));
            Assert.Equal("localhost", Config.GetString("Database", "Server"));
        }

        [Fact]
        public void TypedReaders_ReturnWrittenValues()
        {
            UseConfig("[Values]\nInt=-42\nBool=true\nDouble=2.5\nDecimal=19.99\nUshort=65535\n");

            Assert.Equal(-42, Config.GetInt("Values", "Int"));
            Assert.True(Config.GetBool("Values", "Bool"));
            Assert.Equal(2.5, Config.GetDouble("Values", "Double"));
            Assert.Equal(19.99m, Config.GetDecimal("Values", "Decimal"));
            Assert.Equal((ushort)65535, Config.GetUshort("Values", "Ushort"));
        }

        [Fact]
        public void Readers_FailOnMissingOrBadValues()
        {
            UseConfig("[Values]\nInt=abc\nBool=1\nUshort=70000\n");

            Assert.Null(Config.GetString("Values", "Missing"));
            Assert.Throws<FormatException>(() => Config.GetInt("Values", "Int"));
            Assert.Throws<FormatException>(() => Config.GetBool("Values", "Bool"));
            Assert.Throws<OverflowException>(() => Config.GetUshort("Values", "Ushort"));
        }
    }
}
