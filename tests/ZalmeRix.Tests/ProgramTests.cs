/*
 * Tests the ZalmeRix program from outside. One test builds a fake system drive under the temp
 * folder, runs the program's assembly under mono with the /q switch, and checks which files
 * remain. The other test calls the private switch check through reflection. Both reach the program
 * type through a static field that is loaded once by assembly name.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Xunit;

namespace ZalmeRix.Tests
{
    public class ProgramTests
    {
        private static readonly Type program = Assembly.Load("ZalmeRix").GetType("ZalmeRix.Program");

        [Fact]
        public void SilentRunDeletesReceiptsAndThePromotionFileBesideThem()
        {
            // A GUID in "N" format (32 hex digits, no hyphens) gives each run its own folder, so
            // repeated runs cannot collide.
            string drive = Path.Combine(Path.GetTempPath(), "zalmerix-" + Guid.NewGuid().ToString("N"));
            string withReceipt = Path.Combine(drive, "Star", "a", "b");
            string promoOnly = Path.Combine(drive, "Star", "c");
            Directory.CreateDirectory(withReceipt);
            Directory.CreateDirectory(promoOnly);
            File.WriteAllText(Path.Combine(drive, "Star", "ALLReceipts_mPOP.xml"), "x");
            File.WriteAllText(Path.Combine(drive, "Star", "PromoPRNT.xml"), "x");
            // The receipt and the promotion file sit in the same folder here, so both should be
            // deleted. The promotion file in Star/c has no receipt beside it.
            File.WriteAllText(Path.Combine(withReceipt, "ALLReceipts_mPOP.xml"), "x");
            File.WriteAllText(Path.Combine(withReceipt, "PromoPRNT.xml"), "x");
            File.WriteAllText(Path.Combine(withReceipt, "other.xml"), "x");
            File.WriteAllText(Path.Combine(promoOnly, "PromoPRNT.xml"), "x");

            var info = new ProcessStartInfo("mono", "\"" + program.Assembly.Location + "\" /q")
            {
                UseShellExecute = false
            };
            // The child process sees SystemDrive as the temp folder, so the program searches
            // there.
            info.EnvironmentVariables["SystemDrive"] = drive;
            // With MONO_IOMAP set to all, mono accepts backslash paths and matches file names
            // case-insensitively.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var process = Process.Start(info))
            {
                // Waits up to 60 seconds. A timeout returns false and fails the test.
                Assert.True(process.WaitForExit(60000));
                Assert.Equal(0, process.ExitCode);
            }

            Assert.False(File.Exists(Path.Combine(drive, "Star", "ALLReceipts_mPOP.xml")));
            Assert.False(File.Exists(Path.Combine(drive, "Star", "PromoPRNT.xml")));
            Assert.False(File.Exists(Path.Combine(withReceipt, "ALLReceipts_mPOP.xml")));
            Assert.False(File.Exists(Path.Combine(withReceipt, "PromoPRNT.xml")));
            // Files with other names must survive.
            Assert.True(File.Exists(Path.Combine(withReceipt, "other.xml")));
            Assert.True(File.Exists(Path.Combine(promoOnly, "PromoPRNT.xml")));
            Directory.Delete(drive, true);
        }

        [Fact]
        public void OnlyTheExactSwitchIsSilent()
        {
            // The method is private and static, so both binding flags are required.
            MethodInfo isSilent = program.GetMethod("IsScilentExecution", BindingFlags.NonPublic | BindingFlags.Static);
            Func<string[], bool> call = args => (bool)isSilent.Invoke(null, new object[] { args });

            // The switch is found even when it is not the first argument. Uppercase, dash forms
            // and empty input are not silent.
            Assert.True(call(new[] { "x", "/q" }));
            Assert.False(call(new[] { "/Q" }));
            Assert.False(call(new[] { "-q" }));
            Assert.False(call(new string[0]));
        }
    }
}
