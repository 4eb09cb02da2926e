/*
 * Entry point: checks for exactly three arguments, resolves them into absolute paths, confirms the
 * source and destination files exist and runs the merge, reporting any exception in a message box.
 * Returns 0 after the merge finishes and -1 on bad usage or any error.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;

using MergeWord.Properties;
using System.IO;

using Microsoft.Win32;

namespace MergeWord
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            Trace.TraceInformation("Application initialized");

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            try
            {
                LogParameters(args);
                
                MergeParameters mergeParameters = GetMergeParameters(args);
                if (mergeParameters == null)
                {
                    ShowUsage();
                    // A wrong argument count shows the usage box and exits with -1 without
                    // touching Word.
                    return -1;
                }
                CheckDocument(mergeParameters.SourceDocument);
                // The output file is not checked; it need not exist before the merge saves it.
                CheckDocument(mergeParameters.DestinationDocument);
                
                MergeWord mergeWord = new MergeWord(mergeParameters);
                // Returns only after the user closes the result document in Word, so the process
                // stays alive for the whole review.
                mergeWord.PerformMerge();
            }
            catch (Exception ex)
            {
                ShowException(ex);
                return -1;
            }
            return 0;
        }

        static void LogParameters(string[] args)
        {
            foreach (string argument in args)
            {
                Trace.TraceInformation("Argument: " + argument);
            }
        }

        static void CheckDocument(string document)
        {
            if (!File.Exists(document))
            {
                throw new Exception(string.Format("File {0} does not exist.  Cannot compare the documents.", document));
            }
        }

        static void ShowUsage()
        {
            MessageBox.Show("Usage: MergeWord.exe src.doc dst.doc output.doc",
                "Docsync Studio",
                MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        static MergeParameters GetMergeParameters(string[] args)
        {
            // A null array or any count but three, e.g. two paths, yields null.
            if (args == null || args.Length != 3)
                return null;

            return new MergeParameters(args[0], args[1], args[2]);
        }

        static void ShowException(Exception ex)
        {
            MessageBox.Show(ex.Message, "Docsync Studio", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
