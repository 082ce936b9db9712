/*
 * Tests drive Form1 from outside. Each test builds a temporary folder of script copies named after
 * the programs Form1 starts, and detects a start through the started.txt file the script leaves,
 * whose trimmed text is compared with the expected program name and arguments. Error posts are
 * caught by an HttpListener on a free loopback port, with Form1.siteurl pointed at it before the
 * call. The current directory and siteurl are process-wide, so tests share that state, and message
 * boxes are dismissed by a WinForms timer armed before the call that shows them.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;
namespace jm_ocr_auto
{
    public class Form1Tests
    {
        static string Exe = typeof(Form1).Assembly.Location;
        /// <summary>
        /// The path climbs four folders up from the test assembly; if that layout differs,
        /// File.Copy in NewFolder fails for every test that copies the script.
        /// </summary>
        static string StandIn = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Exe), "../../../../stubs/standin.sh"));

        static string NewFolder(params string[] standIns)
        {
            // GetRandomFileName gives a fresh name, so each test starts with an empty folder of
            // its own.
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            foreach (string name in standIns)
            {
                File.Copy(StandIn, Path.Combine(dir, name));
            }
            return dir;
        }

        static string WaitForStarted(string dir)
        {
            string path = Path.Combine(dir, "started.txt");
            // Polls up to 50 times at 100 ms, about five seconds, then returns null, so a missing
            // start fails the assertion instead of hanging.
            for (int i = 0; i < 50 && !File.Exists(path); i++)
            {
                Thread.Sleep(100);
            }
            return File.Exists(path) ? File.ReadAllText(path).Trim() : null;
        }

        static string NewWorkingFolder(params string[] standIns)
        {
            string dir = NewFolder(standIns);
            // The current directory is set for the whole process, so relative names such as the
            // NPOI.dll written by tests resolve into this folder.
            Directory.SetCurrentDirectory(dir);
            return dir;
        }

        static int FreePort()
        {
            // Port 0 lets the system pick a free port. The port is read and released, so another
            // process could take it before the listener binds.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        static HttpListener ListenAsSite()
        {
            // siteurl is static, so every later post in the process goes to this listener until
            // another test changes it.
            Form1.siteurl = "http://127.0.0.1:" + FreePort() + "/";
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(Form1.siteurl);
            listener.Start();
            return listener;
        }

        // The log waits for the answer, so the site answers on another thread.
        static Task<string> Receive(HttpListener listener)
        {
            return listener.GetContextAsync().ContinueWith(next =>
            {
                HttpListenerContext context = next.Result;
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                context.Response.Close();
                // A failed Assert throws inside the continuation. It surfaces only when Received
                // reads Result, wrapped in an AggregateException.
                Assert.Equal("POST /user/pcapp/errlogtxt.php", context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath);
                return body;
            });
        }

        static string Received(Task<string> received)
        {
            // Allows ten seconds for the post to arrive before the test fails.
            Assert.True(received.Wait(10000));
            return received.Result;
        }

        // MessageBox.Show blocks; the timer answers the notice with OK from its modal loop.
        static void AnswerNoticeWithOk()
        {
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 300;
            timer.Tick += (sender, e) =>
            {
                timer.Stop();
                // Clicks the AcceptButton of OpenForms[0], which the test expects to be the notice
                // shown by the call under test.
                Application.OpenForms[0].AcceptButton.PerformClick();
            };
            timer.Start();
        }

        [Fact]
        public void LaunchStartsTheOcrProgramAndExits()
        {
            string dir = NewFolder("ocr_beldarex.exe", "ocr_beldarex_x64.exe");
            // An empty NPOI.dll is present so the launch skips the updater, as
            // UpdateSoftStartsNothingWhenNpoiIsThere shows for UpdateSoft.
            File.WriteAllBytes(Path.Combine(dir, "NPOI.dll"), new byte[0]);
            // Runs the built executable under mono in its own process with dir as its working
            // folder. It must exit with code 0 within 60 seconds.
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Exe + "\"");
            info.WorkingDirectory = dir;
            info.UseShellExecute = false;
            using (Process launcher = Process.Start(info))
            {
                Assert.True(launcher.WaitForExit(60000));
                Assert.Equal(0, launcher.ExitCode);
            }
            // Both OCR programs are present, and only the x64 one is expected to be started.
            Assert.Equal("ocr_beldarex_x64.exe", WaitForStarted(dir));
        }

        [Fact]
        public void ErrLogPostSendsOneLineCutTo1000Characters()
        {
            using (HttpListener listener = ListenAsSite())
            {
                Task<string> received = Receive(listener);
                Form1.ErrLogPost("ex", "a\r\nb" + new string('x', 1003));
                // The input is "a", CR, LF, "b" and 1003 x, which is 1007 characters. CR and LF
                // each arrive as '+', and the text is cut to 1000 characters: a, two '+', b and
                // 996 x.
                Assert.Equal("ex=ok&value=1.0.0.0&v=a++b" + new string('x', 996), Received(received));
            }
        }

        [Fact]
        public void ErrLogPostSwallowsAFailedPost()
        {
            Form1.siteurl = "http://127.0.0.1:" + FreePort() + "/";
            // Nothing listens on the port, so the post fails. The test passes only if ErrLogPost
            // does not throw.
            Form1.ErrLogPost("ex", "nobody listens");
        }

        [Fact]
        public void UpdateSoftStartsNothingWhenNpoiIsThere()
        {
            string dir = NewWorkingFolder("AutoUpdater.exe");
            File.WriteAllBytes("NPOI.dll", new byte[0]);
            Assert.False(Form1.UpdateSoft());
            // A start cannot be polled for absence, so the test waits a fixed second before
            // checking that no started.txt appeared.
            Thread.Sleep(1000);
            Assert.False(File.Exists(Path.Combine(dir, "started.txt")));
        }

        [Fact]
        public void UpdateSoftStartsTheUpdaterWhenNpoiIsMissing()
        {
            string dir = NewWorkingFolder("AutoUpdater.exe");
            AnswerNoticeWithOk();
            Assert.True(Form1.UpdateSoft());
            // The expected line holds the updater's arguments after its name, so argument order is
            // checked as well.
            Assert.Equal("AutoUpdater.exe null https://soft.ocrvendor.example/dll/ocr_beldarex_setup_auto.zip true", WaitForStarted(dir));
        }

        [Fact]
        public void UpdateSoftPostsTheExceptionWhenTheUpdaterCannotStart()
        {
            // The folder has no AutoUpdater.exe, so starting it fails. UpdateSoft still returns
            // true and posts the exception text as one line.
            NewWorkingFolder();
            using (HttpListener listener = ListenAsSite())
            {
                Task<string> received = Receive(listener);
                AnswerNoticeWithOk();
                Assert.True(Form1.UpdateSoft());
                string body = Received(received);
                Assert.StartsWith("ex=ok&value=1.0.0.0&v=", body);
                Assert.Contains("Exception", body);
                Assert.DoesNotContain("\n", body);
            }
        }

        [Fact]
        public void ProcessStartExeStartsTheOcrProgramThatIsThere()
        {
            string dir = NewWorkingFolder("ocr_beldarex_x64.exe");
            // Only the x64 program is in this folder, and ProcessStartExe is expected to start
            // nothing from it.
            Form1.ProcessStartExe();
            Thread.Sleep(1000);
            Assert.False(File.Exists(Path.Combine(dir, "started.txt")));
            dir = NewWorkingFolder("ocr_beldarex.exe");
            Form1.ProcessStartExe();
            Assert.Equal("ocr_beldarex.exe", WaitForStarted(dir));
        }

        [Fact]
        public void Get45PlusFromRegistryReadsTheReleaseDword()
        {
            string path = "SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full\\";
            RegistryKey machine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            // GetUninitializedObject builds a Form1 without running its constructor, so no launch
            // happens during the test.
            Form1 form = (Form1)FormatterServices.GetUninitializedObject(typeof(Form1));
            // Removing the key first makes Get45PlusFromRegistry take its missing-key path, which
            // returns 1.
            machine.DeleteSubKeyTree(path, false);
            Assert.Equal(1, form.Get45PlusFromRegistry());
            try
            {
                using (RegistryKey key = machine.CreateSubKey(path))
                {
                    key.SetValue("Release", 528040, RegistryValueKind.DWord);
                }
                // The Release DWORD is returned as its number when the key exists.
                Assert.Equal(528040, form.Get45PlusFromRegistry());
            }
            finally
            {
                machine.DeleteSubKeyTree(path, false);
            }
        }

        [Fact]
        public void NoNetShowPostsAndStartsTheSetup()
        {
            string dir = NewWorkingFolder("setup_102249303_9510044.exe");
            Form1 form = (Form1)FormatterServices.GetUninitializedObject(typeof(Form1));
            using (HttpListener listener = ListenAsSite())
            {
                Task<string> received = Receive(listener);
                AnswerNoticeWithOk();
                form.NoNetShow();
                // The notNet post carries an empty v field.
                Assert.Equal("notNet=ok&value=1.0.0.0&v=", Received(received));
            }
            Assert.Equal("setup_102249303_9510044.exe", WaitForStarted(dir));
        }
    }
}
