/*
 * Program entry point. A first argument of -testmode turns on GUI test mode, and any other first
 * argument is a file for the main form to open; further arguments are ignored.
 */
using System;
using System.Windows.Forms;

namespace BelraVex.ObmeRix.Standalone {
    static class StandaloneMain
    {
        [STAThread]
        static void Main(string[] argc)
        {
          try {
            string fileToOpen = string.Empty;
            if (argc.Length > 0) {
                if (argc[0].Equals("-testmode"))
                    Utility.GUITestMode = true;
                else
                    fileToOpen = argc[0];
            }
            // Launch WinForms in the correct mode
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
            System.Windows.Forms.Application.Run(new FormMain(fileToOpen));
          } catch (Exception e) {
            Utility.ProcessInternalError(e);
          }
        }   
    }
}
