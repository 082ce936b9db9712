/*
 * Runs a fixed launch sequence from the form's constructor, so no window is shown. It posts an
 * "auto" log entry to the site, and if NPOI.dll is missing it asks the user to download components
 * and starts AutoUpdater.exe with the package URL. It then starts the OCR program and ends the
 * process. The static fields hold the shared URLs and file names.
 */
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
namespace jm_ocr_auto
{
    public class Form1 : Form
    {
        private System.ComponentModel.IContainer components = null;
        public static string siteurl = "https://it.ocrvendor.example/";
        /// <summary>
        /// The entry assembly's name is appended inside the parentheses, so each executable reports
        /// its own name to the server.
        /// </summary>
        public static string userAgent = "Mozilla/5.0 (Windows NT 10.0; WOW64;" + Path.GetFileName(Assembly.GetEntryAssembly().GetName().Name) + ")";
        public static string Upname = "ocr_beldarex_setup_auto.zip";
        public static string ExePath = AppDomain.CurrentDomain.BaseDirectory;
        public static string AutoUpdater = "AutoUpdater.exe";
        public static string UpUrl = "https://soft.ocrvendor.example/dll/";
        public static string setupzip = "ocr_beldarex_setup_auto.zip";
        public static string ocrexe = "ocr_beldarex";
        public Form1()
        {
            // The order matters: the log goes out first, then the updater may start, and only then
            // does the OCR program launch.
            ErrLogPost("auto");
            UpdateSoft();
            ProcessStartExe();
            // Exiting here ends the process before the constructor returns, so the form is never
            // displayed.
            Environment.Exit(0);
        }


        /// <summary>
        /// Reads the Release value from the 32-bit registry view and returns 1 when the key or the
        /// value is absent. The (int) unboxing throws if the value is not stored as a 32-bit
        /// integer.
        /// </summary>
        public int Get45PlusFromRegistry()
        {
            using (RegistryKey ndpKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full\\"))
            {
                if (ndpKey != null && ndpKey.GetValue("Release") != null)
                {
                    return CheckFor45PlusVersion((int)ndpKey.GetValue("Release"));
                }
                else return 1;
            }
        }
        public void NoNetShow()
        {
            ErrLogPost("notNet");
            string msg = "温馨提示";
            string note = "程序必须依赖Net Framework4.5.2才能正常运行，但您的系统尚未安装，请点击确定,安装完成后再点击此程序！";
            DialogResult r = MessageBox.Show(note, msg, MessageBoxButtons.OK, MessageBoxIcon.Error);
            if (r == DialogResult.OK)
            {
                // The installer is started by a bare file name, so it is resolved relative to the
                // current working directory.
                System.Diagnostics.Process.Start("setup_102249303_9510044.exe");
            }
        }
        /// <summary>
        /// Any failure while building or sending the request is swallowed, so logging never
        /// interrupts the caller.
        /// </summary>
        public static void ErrLogPost(string setups,string poststr = "")
        {

            string url = siteurl + "user/pcapp/errlogtxt.php";
            try
            {
                    string ver = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                // Line breaks become spaces so the logged value stays on one line.
                poststr = Regex.Replace(poststr, @"\n", " ");
                poststr = Regex.Replace(poststr, @"\r", " ");
                // Only strings longer than 1006 characters are cut to 1000. A 1006-character
                // string is kept whole, while a 1007-character one becomes 1000.
                if (poststr.Length > 1006)
                {
                    poststr = poststr.Substring(0, 1000);
                }
                // The body reads "setups=ok&value=version&v=poststr", poststr URL-encoded;
                // ErrLogPost("auto") sends "auto=ok&value=<version>&v=".
                byte[] postData = Encoding.UTF8.GetBytes(setups + "=ok&value=" + ver + "&v=" + WebUtility.UrlEncode(poststr));
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);

                    // This setting applies to the whole process, not just this request.
                    ServicePointManager.DefaultConnectionLimit = 50;
                    request.Method = "POST";// 设置请求方式
                    request.ContentType = "application/x-www-form-urlencoded; charset=UTF-8";// 设置提交的主体格式 
                    request.UserAgent = userAgent;
                    request.ContentLength = postData.Length;
                    Stream newStream = request.GetRequestStream();
                    newStream.Write(postData, 0, postData.Length);
                    newStream.Close();
                    // This waits for the server's reply and discards its content, so the call
                    // blocks until the server answers or times out.
                    request.GetResponse().Close();
            }
            catch
            {

            }
        }
        /// <summary>
        /// Returns false when NPOI.dll is present. Otherwise it returns true, even if the updater
        /// failed to start.
        /// </summary>
        public static bool UpdateSoft()
        {
            string path = "NPOI.dll";
            if (File.Exists(path))
            {
                return false;
            }
            else
            {
                string msg = "温馨提示";
                string note = "程序即将下载最新的初始依赖组件。";
                try
                {
                    DialogResult r = MessageBox.Show(note, msg, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    if (r == DialogResult.OK)
                    {
                        // The arguments are "null", the full package URL (UpUrl followed by
                        // Upname), and "true".
                        Process.Start(AutoUpdater, "null " + UpUrl + Upname + " true");
                    }
                }
                catch (Exception ex)
                {
                    // The full exception text, for example from a missing AutoUpdater.exe, is sent
                    // as the log value.
                    ErrLogPost("ex", "" + ex);
                }
                return true;

            }
        }
        public static void ProcessStartExe()
        {
            bool isWin64 = Environment.Is64BitOperatingSystem;
            // 64-bit systems start ocr_beldarex_x64.exe when it is there, else ocr_beldarex.exe.
            if (File.Exists(ocrexe + ".exe"))
            {
                if (isWin64 && File.Exists(ocrexe + "_x64.exe"))
                {
                    System.Diagnostics.Process.Start(ocrexe + "_x64.exe");
                }
                else
                {
                    System.Diagnostics.Process.Start(ocrexe + ".exe");
                }

            }
        }

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Text = "Form1";
        }

        #endregion
        internal static int CheckFor45PlusVersion(int releaseKey)
        {
            // The release number is passed through unchanged.
            return releaseKey;
        }
    }
}
