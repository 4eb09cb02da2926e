/*
 * Drives Word through late-bound COM calls to combine two documents and then blocks until the user
 * closes the result. PerformMerge snapshots Word windows, starts Word, hooks DocumentBeforeClose,
 * opens the destination, compares or merges the source into it by Word's version, saves the active
 * document under the output path and brings Word forward. OnDocumentBeforeClose handles only the
 * output document: it has pending revisions accepted or rejected, saves, and sets the finished
 * flag. WaitApplicationFinished polls that flag before PerformMerge returns.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;

namespace MergeWord
{
    class MergeWord
    {
        public MergeWord(MergeParameters mergeParameters)
        {
            mMergeParameters = mergeParameters;
            mWordAutomation = new WordAutomation();
        }

        // http://msdn.microsoft.com/en-us/library/office/ff837519%28v=office.15%29.aspx
        const int vOffice2000 = 9;
        const int vOffice2002 = 10;
        const int vOffice2003 = 11;
        const int vOffice2007 = 12;

        internal void PerformMerge()
        {
            Trace.TraceInformation("Starting merge...");

            // Must run before Word is started below, so the window snapshot excludes the instance
            // this run creates and CaptureWordWindowHandle can single it out.
            mWordHandler = new WordHandler();
            mWordHandler.Initialize();

            object wordObject = mWordAutomation.GetWordApplication();
            object docsObject = wordObject.GetType().InvokeMember("Documents",
                BindingFlags.GetProperty, null, wordObject, null);

            // Bound before any document is opened; the finished flag is set only in this handler,
            // so without it the final wait would never end.
            LateBindEvent(wordObject, "DocumentBeforeClose", "OnDocumentBeforeClose");

            Trace.TraceInformation("DocumentBeforeClose event binded...");

            Type type = docsObject.GetType();
            object dstDoc = type.InvokeMember(
                "Open", BindingFlags.InvokeMethod, null,
                docsObject, new object[] { mMergeParameters.DestinationDocument });

            Trace.TraceInformation("Destination document {0} opened",
                mMergeParameters.DestinationDocument);

            // Version is a string such as "11.0", parsed with the invariant culture so the dot is
            // the decimal separator in any locale; "11.0" gives 11, which is below 12.
            object version = wordObject.GetType().InvokeMember("Version",
                BindingFlags.GetProperty, null, wordObject, null);

            wordObject.GetType().InvokeMember("Visible", BindingFlags.SetProperty,
                null, wordObject, new object[] { true });

            //Compare the destination documento to source doc 
            if (decimal.Parse(version.ToString(), CultureInfo.InvariantCulture) < vOffice2000)
            {
                // Reached only for a parsed version below 9; only the source path is passed.
                dstDoc.GetType().InvokeMember("Compare",
                    BindingFlags.InvokeMethod, null, dstDoc,
                    new object[] { mMergeParameters.SourceDocument });

                Trace.TraceInformation("Source document {0} compared (vOffice2000)",
                    mMergeParameters.SourceDocument);
            }
            else if (decimal.Parse(version.ToString(), CultureInfo.InvariantCulture) < vOffice2007)
            {
                // Versions from 9 up to below 12, e.g. 11, pass the source path, "Comparison", 2
                // and two true flags as positional Compare arguments.
                dstDoc.GetType().InvokeMember("Compare",
                    BindingFlags.InvokeMethod, null, dstDoc,
                    new object[] { mMergeParameters.SourceDocument,
                        "Comparison", 2, true, true });

                Trace.TraceInformation("Source document {0} compared (vOffice2007)",
                    mMergeParameters.SourceDocument);
            }
            else
            {
                // Version 12 and above, e.g. 14, merge instead of compare.
                dstDoc.GetType().InvokeMember("Merge",
                    BindingFlags.InvokeMethod, null, dstDoc,
                    new object[] { mMergeParameters.SourceDocument });
                Trace.TraceInformation("Source document {0} merged",
                    mMergeParameters.SourceDocument);
            }

            if (decimal.Parse(version.ToString(), CultureInfo.InvariantCulture) >= vOffice2002)
            {
                // From version 10 on, the destination is closed without saving its changes (the
                // false argument); for version 9 it stays open when ActiveDocument is read below.
                dstDoc.GetType().InvokeMember("Close",
                    BindingFlags.InvokeMethod, null, dstDoc,
                    new object[] { false });

                Trace.TraceInformation("Destination document {0} closed (vOffice2010)",
                    mMergeParameters.DestinationDocument);
            }

            object activeDocument = wordObject.GetType().InvokeMember("ActiveDocument",
                BindingFlags.GetProperty, null, wordObject, null);

            // Saving under the output path makes the document's FullName contain that path, which
            // is how IsMergeResult recognizes it when it is closed.
            activeDocument.GetType().InvokeMember("SaveAs",
                BindingFlags.InvokeMethod, null, activeDocument,
                new object[] { mMergeParameters.OutputDocument });

            Trace.TraceInformation("Active document saved as {0}",
                mMergeParameters.OutputDocument);

            // Called once Word is visible; if no Word window is new since the snapshot, the handle
            // stays zero and BringToFront does nothing.
            mWordHandler.CaptureWordWindowHandle();

            mWordHandler.BringToFront();
            Trace.TraceInformation("Merge window bring to front");

            WaitApplicationFinished();
        }



        /// <summary>
        /// Subscribes the public method of this class named delegateName to the COM object's event
        /// eventName. GetMethod without binding flags finds only public methods, and the method's
        /// signature must fit the event's delegate type or CreateDelegate throws.
        /// </summary>
        private void LateBindEvent(object wordObject, string eventName, 
            string delegateName)
        {
            EventInfo wordEvent = wordObject.GetType().GetEvent(eventName);
            MethodInfo wordEventHandler = this.GetType().GetMethod(delegateName);

            Type delegateType = wordEvent.EventHandlerType;

            Delegate handlerDelegate = Delegate.CreateDelegate(delegateType,
                this, wordEventHandler);

            MethodInfo addHandler = wordEvent.GetAddMethod();

            addHandler.Invoke(wordObject, new object[] { handlerDelegate});
        }

        public void OnDocumentBeforeClose(object doc, ref bool cancel)
        {
            Trace.TraceInformation("OnDocumentBeforeClose event received");

            // Closing any other document returns before the try, so the finished flag is untouched
            // and the wait goes on.
            if (!IsMergeResult(doc))
                return;

            bool saveDocument = false;

            // Every exit from this try, including the early returns when there is no revisions
            // object or the count is zero, runs the finally, so closing the output with nothing
            // pending ends the wait.
            try
            {
                object revisionsObject = doc.GetType().InvokeMember("Revisions",
                    BindingFlags.GetProperty, null, doc, null);

                if (revisionsObject == null)
                    return;

                object count = revisionsObject.GetType().InvokeMember("Count",
                    BindingFlags.GetProperty, null, revisionsObject, null);

                Trace.TraceInformation("The document has {0} pending revisions", count);

                if (int.Parse(count.ToString()) == 0)
                    return;

                // a zero handle means no owner, as on Windows (Mono looks any other owner up)
                DialogResult res = MessageBox.Show(mWordHandler.Handle == IntPtr.Zero ? null : mWordHandler,
                        "The result document has " + count.ToString()
                        + " pending changes. You must accept or reject all the changes before saving the document."
                        + Environment.NewLine + Environment.NewLine
                        + "Click \"Yes\" to accept all and \"No\" to reject all.",
                    "Docsync Studio",
                    MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);

                if (res == DialogResult.Cancel)
                {
                    Trace.TraceInformation("Cancelling...");
                    // Keeps the document open; the finally then stores false in the finished flag
                    // and nothing is saved.
                    cancel = true;
                    return;
                }

                if (res == DialogResult.Yes)
                {
                    Trace.TraceInformation("Accepting all revisions");

                    doc.GetType().InvokeMember("AcceptAllRevisions",
                        BindingFlags.InvokeMethod, null, doc, new object[] { });

                    saveDocument = true;
                }

                if (res == DialogResult.No)
                {
                    Trace.TraceInformation("Rejecting all revisions");

                    doc.GetType().InvokeMember("RejectAllRevisions",
                        BindingFlags.InvokeMethod, null, doc, new object[] { });

                    saveDocument = true;
                }
            }
            finally
            {
                // Reached for Yes or No only when the accept or reject call returned; SaveDocument
                // reports a failed save in a message box instead of throwing.
                if (saveDocument)
                {
                    Trace.TraceInformation("Saving document...");

                    SaveDocument(doc);
                }

                Trace.TraceInformation("Setting mApplication finished to {0}", !cancel);
                mApplicationFinished = !cancel;
            }
        }

        private static void SaveDocument(object doc)
        {
            try
            {
                doc.GetType().InvokeMember("Save",
                    BindingFlags.InvokeMethod, null, doc, new object[] { });
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error saving document: " + ex.Message,
                    "Docsync Studio", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Matches by case-sensitive substring: the document is the result when its FullName
        /// contains the absolute output path.
        /// </summary>
        bool IsMergeResult(object doc)
        {
            object docName = doc.GetType().InvokeMember("FullName", 
                BindingFlags.GetProperty, null, doc, null);

            return docName.ToString().Contains(mMergeParameters.OutputDocument);
        }

        /// <summary>
        /// Polls every 150 ms on the calling thread with no timeout; it returns only after
        /// OnDocumentBeforeClose stores true.
        /// </summary>
        public void WaitApplicationFinished()
        {
            while (!mApplicationFinished)
            {
                System.Threading.Thread.Sleep(150);
            }

            Trace.TraceInformation("Application finished");
        }

        private MergeParameters mMergeParameters;
        private WordAutomation mWordAutomation;
        private WordHandler mWordHandler;
        private bool mApplicationFinished = false;
    }
}
