using PrinterStandIn;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Resources;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace RemoteConfig.Tests
{
    /// <summary>
    /// Each test starts the program (Driver, which runs RemoteConfig's Program.Main) in its own
    /// process with the command line the caller gives, against a printer stand-in on a free port.
    /// </summary>
    public class Form1Tests : IDisposable
    {
        /// <summary>
        /// The exact bytes of one settings read; expected traffic is built from copies of it.
        /// </summary>
        private static readonly byte[] ReadRequest = { 0x1B, 0x1D, 0x29, 0x4E, 0x02, 0x00, 0x48, 0x01 };
        /// <summary>
        /// Loads RemoteConfig's own resources, so the expected texts follow the test process's UI
        /// culture.
        /// </summary>
        private static readonly ResourceManager Resources = new ResourceManager("RemoteConfig.Properties.Resources", typeof(Form1).Assembly);

        private readonly StandInPrinter printer = new StandInPrinter(0) { RestartMilliseconds = 1000 };
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own home folder.
        /// </summary>
        private readonly string home = Path.Combine(Path.GetTempPath(), "remoteconfig-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Replaced by each Start, so the lines of one run are never mixed with another's.
        /// </summary>
        private BlockingCollection<string> lines;
        private readonly List<string> output = new List<string>();
        private readonly ConcurrentQueue<string> errors = new ConcurrentQueue<string>();
        private Process process;

        public Form1Tests()
        {
            printer.Start();
        }

        public void Dispose()
        {
            if (process != null && !process.HasExited)
                process.Kill();
            printer.Stop();
            if (Directory.Exists(home))
                Directory.Delete(home, true);
        }

        [Fact]
        public void FirmwareUpTo2_2ShowsTheWarningAndEndsBeforeAnySettingIsRead()
        {
            printer.FirmwareVersion = "2.2";
            Start("/p TCP:127.0.0.1 /s \"\" /t 5000");

            WaitFor("END");
            // The warning must be the first line read, and END the only other one.
            Assert.Equal(Error("String_FirmwareDependency_Warning"), output[0]);
            Assert.Equal(2, output.Count);
            Assert.Empty(printer.Received);
        }

        [Fact]
        public void ReadsTheStoredValueAtStart()
        {
            // Value 1 shows as Enable checked and Disable unchecked.
            printer.Values[0x38] = 0x01;
            Start("/p TCP:127.0.0.1 /s \"\" /t 5000");

            Assert.Equal("STATE True False", WaitFor("STATE"));
            Assert.Equal(ReadRequest, printer.Received);
            Close();
        }

        [Fact]
        public void ReloadReadsTheValueAgain()
        {
            printer.Values[0x38] = 0x00;
            Start("/p TCP:127.0.0.1 /s \"\" /t 5000");
            Assert.Equal("STATE False True", WaitFor("STATE"));

            printer.Values[0x38] = 0x01;
            process.StandardInput.WriteLine("reload");

            Assert.Equal("STATE True False", WaitFor("STATE"));
            // Each load sends one read, one at start and one on reload.
            Assert.Equal(ReadRequest.Concat(ReadRequest), printer.Received);
            Close();
        }

        [Fact]
        public void StoreWritesTheChoiceRestartsThePrinterAndReportsOnceItIsBack()
        {
            printer.Values[0x38] = 0x01;
            Start("/p TCP:127.0.0.1 /s \"\" /t 5000");
            WaitFor("STATE");

            process.StandardInput.WriteLine("store-disable");

            Assert.Equal("MSG " + Resources.GetString("Msg_StoreResult_Success_Title") + "|" + Escape(Resources.GetString("Msg_StoreResult_Success_Message")), WaitFor("MSG"));
            byte[] store = { 0x1B, 0x1D, 0x29, 0x4E, 0x03, 0x00, 0x38, 0x01, 0x00, 0x1B, 0x1D, 0x29, 0x4E, 0x03, 0x00, 0x70, 0x01, 0x00 };
            Assert.Equal(ReadRequest.Concat(store), printer.Received);
            Assert.Equal(0x00, printer.Values[0x38]);
            Close();
        }

        [Fact]
        public void UILanguageIsTheCultureNamedInTheRegistry()
        {
            // Mono keeps HKEY_CURRENT_USER under $HOME/.mono/registry.
            string key = Path.Combine(home, ".mono", "registry", "CurrentUser", "software", "mivadex", "star mpop", "printerutility", "localhandler");
            Directory.CreateDirectory(key);
            // Stores PrimaryLanguageId as ja-JP in the per-user registry that Mono reads from
            // HOME.
            File.WriteAllText(Path.Combine(key, "values.xml"), "<values><value name=\"PrimaryLanguageId\" type=\"string\">ja-JP</value></values>");
            printer.Values[0x38] = 0x01;
            Start("/p TCP:127.0.0.1 /s \"\" /t 5000");
            WaitFor("STATE");

            process.StandardInput.WriteLine("texts");
            Assert.Equal("TEXTS 設定|保存", WaitFor("TEXTS"));
            process.StandardInput.WriteLine("store-disable");
            Assert.StartsWith("MSG 成功|設定を保存しました。", WaitFor("MSG"));
            process.StandardInput.WriteLine("close");
            // END ja-JP shows that the culture set at start is still the thread's UI culture when
            // the program returns.
            Assert.Equal("END ja-JP", WaitFor("END"));
        }

        [Fact]
        public void StartUpErrorsShowOneMessageAndEnd()
        {
            // Without /s and /t the program shows "Invalid parameter" and ends.
            Start("/p TCP:127.0.0.1");
            WaitFor("END");
            Assert.Equal("MSG " + Resources.GetString("String_MessageBoxCaption_Error") + "|Invalid parameter", output[0]);
            Assert.Equal(2, output.Count);

            printer.Stop();
            // output is cleared so that index 0 and the count refer to the second run only.
            output.Clear();
            Start("/p TCP:127.0.0.1 /s \"\" /t 5000");
            WaitFor("END");
            Assert.Equal(Error("String_PortException"), output[0]);
            Assert.Equal(2, output.Count);
        }

        [Fact]
        public void AReadFailingAtStartShowsItsMessageAndTheWindowStillOpens()
        {
            // A printer that answers the firmware query and is gone before the read.
            printer.Stop();
            TcpListener gone = new TcpListener(IPAddress.Loopback, printer.Port);
            gone.Start();
            Task.Run(() =>
            {
                using (TcpClient client = gone.AcceptTcpClient())
                {
                    gone.Stop();
                    NetworkStream stream = client.GetStream();
                    // Reads one request line and answers with a firmware line and a blank line;
                    // disposing the client then drops the connection.
                    new StreamReader(stream).ReadLine();
                    byte[] reply = Encoding.ASCII.GetBytes("FirmwareVersion=3.0\n\n");
                    stream.Write(reply, 0, reply.Length);
                }
            });
            Start("/p TCP:127.0.0.1 /s \"\" /t 5000");

            Assert.Equal(Error("String_PortException"), WaitFor("MSG"));
            // Even after the failed read, the window opens and reports its state.
            WaitFor("STATE");
            Close();
        }

        private void Start(string arguments)
        {
            // CodeBase is a URI, and LocalPath turns it into a file path, quoted in case it holds
            // spaces.
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + new Uri(typeof(Driver).Assembly.CodeBase).LocalPath + "\" " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            info.EnvironmentVariables["STARIO_TCP_PORT"] = printer.Port.ToString();
            info.EnvironmentVariables["HOME"] = home;
            // The handler adds to this local, not the field, so late output from an earlier
            // process cannot reach the new collection.
            BlockingCollection<string> lines = this.lines = new BlockingCollection<string>();
            process = Process.Start(info);
            // Null data means stdout has closed. CompleteAdding then makes TryTake fail at once
            // rather than after 60 s.
            process.OutputDataReceived += (sender, e) => { if (e.Data != null) lines.Add(e.Data); else lines.CompleteAdding(); };
            process.ErrorDataReceived += (sender, e) => { if (e.Data != null) errors.Enqueue(e.Data); };
            // Reading begins only here, after both handlers are attached, so no line is missed.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
        }

        /// <summary>Reads the program's lines up to the next one that starts with prefix and returns it.</summary>
        private string WaitFor(string prefix)
        {
            string line;
            do
            {
                // Each line gets up to 60 s. On failure, the message lists every line read so far
                // plus stderr.
                Assert.True(lines.TryTake(out line, 60000), "no " + prefix + " after: " + string.Join(" / ", output.Concat(errors)));
                // Skipped lines are kept too, so tests can check their positions and counts after
                // END.
                output.Add(line);
            }
            while (!line.StartsWith(prefix));
            return line;
        }

        private void Close()
        {
            process.StandardInput.WriteLine("close");
            WaitFor("END");
            // The program must exit within 10 s with code 0.
            Assert.True(process.WaitForExit(10000));
            Assert.Equal(0, process.ExitCode);
        }

        private static string Error(string name)
        {
            return "MSG " + Resources.GetString("String_MessageBoxCaption_Error") + "|" + Escape(Resources.GetString(name));
        }

        private static string Escape(string text)
        {
            // Escapes newlines the same way Driver does, so each expected message matches one
            // stdout line.
            return text.Replace("\n", "\\n");
        }
    }
}
