// Plain stand-in for Microsoft Word's automation object (ProgID "Word.Application"), with only the
// members that MergeWord calls. MergeWord creates it when MERGEWORD_WORD_APPLICATION names it.
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Word
{
    public delegate void DocumentBeforeCloseEventHandler(Document doc, ref bool cancel);

    public class Application
    {
        public event DocumentBeforeCloseEventHandler DocumentBeforeClose;

        public Application()
        {
            mDocuments = new Documents(this);
        }

        public Documents Documents
        {
            get { return mDocuments; }
        }

        public Document ActiveDocument
        {
            get { return mDocuments.Active; }
        }

        public string Version
        {
            get { return mVersion; }
            protected set { mVersion = value; }
        }

        // Shows the window on a UI thread of its own, as Word runs in a process of its own
        public bool Visible
        {
            // Setting false is ignored in this stub, while Word hides its window.
            set
            {
                if (!value || mWindowThread != null)
                    return;

                mWindowThread = new Thread(() => System.Windows.Forms.Application.Run(new WordWindow(this)));
                mWindowThread.IsBackground = true;
                mWindowThread.Start();
            }
        }

        // Raises DocumentBeforeClose and tells whether a handler cancelled the close
        internal bool BeforeClose(Document doc)
        {
            bool cancel = false;
            if (DocumentBeforeClose != null)
                DocumentBeforeClose(doc, ref cancel);
            return cancel;
        }

        private Documents mDocuments;
        /// <summary>
        /// Fixed at 16.0 unless a subclass sets it, whereas Word reports the version installed.
        /// </summary>
        private string mVersion = "16.0";
        private Thread mWindowThread;
    }

    public class Documents
    {
        internal Documents(Application application)
        {
            mApplication = application;
        }

        public Document Open(string fileName)
        {
            return Add(new Document(mApplication, fileName, File.ReadAllLines(fileName)));
        }

        // The document opened or made last that is still open
        internal Document Active
        {
            get
            {
                lock (mOpen)
                    return mOpen.Count == 0 ? null : mOpen[mOpen.Count - 1];
            }
        }

        internal Document Add(Document doc)
        {
            lock (mOpen)
                mOpen.Add(doc);
            return doc;
        }

        internal void Remove(Document doc)
        {
            lock (mOpen)
                mOpen.Remove(doc);
        }

        private Application mApplication;
        private List<Document> mOpen = new List<Document>();
    }
}
