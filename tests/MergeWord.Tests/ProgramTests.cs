using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace MergeWord.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void WrongArgumentCountShowsUsage()
        {
            Assert.Equal(-1, RunMain(new string[] { "a.doc", "b.doc" }, "OK"));
            Assert.Equal("Usage: MergeWord.exe src.doc dst.doc output.doc", mMessage);
        }

        [Fact]
        public void MissingFileIsNamed()
        {
            string missing = Path.GetFullPath("missing.doc");
            // The test assembly's own file is a source that exists, so the check fails on the
            // missing destination.
            Assert.Equal(-1, RunMain(new string[] { GetType().Assembly.Location, missing, "out.doc" }, "OK"));
            Assert.Equal("File " + missing + " does not exist.  Cannot compare the documents.", mMessage);
        }

        [Fact]
        public void MissingWordIsReported()
        {
            string doc = GetType().Assembly.Location;
            // Both paths name an existing file, so the failure can only come from the check for
            // Word.
            Assert.Equal(-1, RunMain(new string[] { doc, doc, "out.doc" }, "OK"));
            Assert.Equal("You must have Microsoft Word installed to perform this operation.", mMessage);
        }

        // Starts MergeWord as its user does, answers its message box and returns the exit code
        int RunMain(string[] args, string answer)
        {
            int exitCode = 0;
            // EntryPoint is the program's Main, and its boxed result is cast to the exit code; a
            // background thread cannot keep the test process alive if Main hangs.
            Thread main = new Thread(() => exitCode = (int)typeof(MergeParameters).Assembly.EntryPoint.Invoke(null, new object[] { args }));
            main.IsBackground = true;
            main.Start();
            // Main cannot return until its box is answered, so Answer has to come before Join.
            mMessage = Answer(answer);
            Assert.True(main.Join(TimeSpan.FromSeconds(10)), "MergeWord did not end");
            return exitCode;
        }

        internal static string Answer(string button)
        {
            Form box = WaitForForm("MessageBoxForm");
            Assert.Equal("Docsync Studio", box.Text);
            string message = (string)box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box);
            Click(box, button);
            return message;
        }

        // Clicks the form's button of that text on the form's own thread, without waiting for what it does
        internal static void Click(Form form, string button)
        {
            // If no control has that text, nothing is clicked and no error is raised.
            foreach (Control control in form.Controls)
            {
                if (control.Text == button)
                    form.BeginInvoke(new MethodInvoker(((Button)control).PerformClick));
            }
        }

        internal static Form WaitForForm(string typeName)
        {
            // 200 tries at 50 ms give about 10 seconds before the TimeoutException.
            for (int i = 0; i < 200; i++)
            {
                try
                {
                    foreach (Form form in Application.OpenForms)
                    {
                        if (form.GetType().Name == typeName && form.Visible)
                            return form;
                    }
                }
                catch (InvalidOperationException)
                {
                    // OpenForms changed while it was read
                }
                Thread.Sleep(50);
            }
            throw new TimeoutException("No " + typeName + " shown");
        }

        private string mMessage;
    }
}
