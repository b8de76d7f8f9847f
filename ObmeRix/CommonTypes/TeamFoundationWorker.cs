/*
 * Checks a file out with an external command-line tool and turns the tool's exit codes into a
 * message, where an empty string means nothing to report. Checkout runs the 'info' command first
 * and then 'checkout'. Each command goes through TfCommandRun, which starts the tool without a
 * window, waits for it to exit and returns the exit code together with the captured standard
 * error.
 */
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;

namespace BelraVex.ObmeRix.CommonTypes
{
    internal static class TeamFoundationWorker
    {
        private const string CheckoutCommand = "checkout ";
        private const string InfoCommand = "info ";

        internal static string Checkout(string pathToTf, string pathToFileToCheckout)
        {
            // Without a tool path, checkout is skipped and the result is empty.
            if (string.IsNullOrEmpty(pathToTf))
            {
                return string.Empty;
            }

            if (!File.Exists(pathToTf))
            {
                return "Cannot find file " + pathToTf;
            }

            // A missing target file is created empty, so the tool always gets an existing path.
            if (!File.Exists(pathToFileToCheckout))
            {
                File.Create(pathToFileToCheckout).Dispose();
            }

            var result = TfCommandRun(pathToTf, pathToFileToCheckout, InfoCommand, out var errorMsg);
            // Exit code 100 from info ends the method. It returns empty when standard error has no
            // 'TF', digits and colon pattern, and an error message when it does. Any other exit
            // code goes on to checkout.
            if (result == 100)
            {
                var isError = new Regex(@"TF(\d+):");
                if (!isError.IsMatch(errorMsg))
                {
                    return string.Empty;
                }
                else
                {
                    return "Unable to get file info. Error: " + errorMsg;
                }
            }

            result = TfCommandRun(pathToTf, pathToFileToCheckout, CheckoutCommand, out var errorMsg2);
            // Exit code 0 with standard-error text returns a note about another user's checkout,
            // and 0 without it returns empty. Codes 1 and 100 and any other code each return a
            // message with the captured standard error appended.
            switch (result)
            {
                case 0:
                    if (!string.IsNullOrEmpty(errorMsg2))
                        return "Suppress file checked out by another user, merge conflicts are possible.";
                    else
                        return string.Empty;
                case 1:
                    return "Tf.exe partial success; this means at least something, or possibly everything, failed to succeed. " + errorMsg2;
                case 100:
                    return "Unable to checkout file. Error: " + errorMsg2;
                default:
                    return "Unexpected Tf.exe behavior. Error: " + errorMsg2;
            }
        }

        /// <param name="pathToTf">path to file "tf.cmd" or "tf.exe"</param>
        /// <param name="pathToFile">path to file which need to checkout</param>
        /// <param name="command">command to pass in tf</param>
        /// <param name="errorMsg">protokol with completing command, empty here</param>
        /// <returns>exit code</returns>
        private static int TfCommandRun(string pathToTf, string pathToFile, string command, out string errorMsg)
        {
            // The command text already ends with a space, so the arguments become, for example,
            // 'checkout "C:\x\a.txt"'. Only standard error is redirected.
            var processStartInfo = new ProcessStartInfo
            {
                FileName = pathToTf,
                Arguments = command + "\"" + pathToFile + "\"",
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardError = true
            };

            var process = Process.Start(processStartInfo);
            process.WaitForExit();
            errorMsg = process.StandardError.ReadToEnd();
            return process.ExitCode;
        }
    }
}
