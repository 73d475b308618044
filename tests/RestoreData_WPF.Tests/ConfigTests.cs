/*
 * Tests Config's string and typed readers against config.ini in the build output folder. Each test
 * either reads the shipped file as is or overwrites it through UseConfig first. xUnit creates a
 * new instance for each test, so the shipped text is captured before every test and written back
 * in Dispose.
 */
using System;
using System.IO;
using RestoreData_WPF.Data;
using Xunit;

namespace RestoreData_WPF.Tests
{
    // Config reads config.ini beside the executable, so these tests share one class, never run
    // in parallel with each other, and put the shipped file back after each test.
    public class ConfigTests : IDisposable
    {
        private static readonly string ConfigPath = Path.Combine(AppContext.BaseDirectory, "config.ini");
        /// <summary>
        /// Captured at construction, before the test body can overwrite the file.
        /// </summary>
        private readonly string shippedText = File.ReadAllText(ConfigPath);

        public void Dispose() => File.WriteAllText(ConfigPath, shippedText);

        private static void UseConfig(string text) => File.WriteAllText(ConfigPath, text);

        [Fact]
        public void ShippedConfig_GivesDatabaseAndServer_FromAnotherWorkingDirectory()
        {
            string otherFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(otherFolder);
            // The test passes only if Config finds config.ini through the base directory rather
            // than the working directory.
            Environment.CurrentDirectory = otherFolder;

            Assert.Equal("RestoreData", Config.GetString("Database", "Database"));
            Assert.Equal("localhost", Config.GetString("Database", "Server"));
        }

        [Fact]
        public void TypedReaders_ReturnWrittenValues()
        {
            // 65535 is the largest ushort, so it must read back without overflow.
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
            // The expected results: a missing key gives null, "1" is not accepted as a bool, and
            // 70000 is above ushort's 65535 limit.
            UseConfig("[Values]\nInt=abc\nBool=1\nUshort=70000\n");

            Assert.Null(Config.GetString("Values", "Missing"));
            Assert.Throws<FormatException>(() => Config.GetInt("Values", "Int"));
            Assert.Throws<FormatException>(() => Config.GetBool("Values", "Bool"));
            Assert.Throws<OverflowException>(() => Config.GetUshort("Values", "Ushort"));
        }
    }
}
