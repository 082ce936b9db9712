using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;
namespace jm_ocr_auto
{
    public class Form1Tests
    {
        static string Exe = typeof(Form1).Assembly.Location;
        static string StandIn = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Exe), "../../../../stubs/standin.sh"));

        static string NewFolder(params string[] standIns)
        {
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
            for (int i = 0; i < 50 && !File.Exists(path); i++)
            {
                Thread.Sleep(100);
            }
            return File.Exists(path) ? File.ReadAllText(path).Trim() : null;
        }

        [Fact]
        public void LaunchStartsTheOcrProgramAndExits()
        {
            string dir = NewFolder("ocr_beldarex.exe", "ocr_beldarex_x64.exe");
            File.WriteAllBytes(Path.Combine(dir, "NPOI.dll"), new byte[0]);
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Exe + "\"");
            info.WorkingDirectory = dir;
            info.UseShellExecute = false;
            using (Process launcher = Process.Start(info))
            {
                Assert.True(launcher.WaitForExit(60000));
                Assert.Equal(0, launcher.ExitCode);
            }
            Assert.Equal("ocr_beldarex_x64.exe", WaitForStarted(dir));
        }
    }
}
