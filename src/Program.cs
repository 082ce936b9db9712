using System;
using System.Windows.Forms;
namespace jm_ocr_auto
{
    static class Program
    {
        /// <summary>
        /// The application's entry: Form1's constructor runs the whole launch.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }
    }
}
