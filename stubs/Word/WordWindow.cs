// Plain stand-in for Word's window: the active document's name and its text with the revisions marked.
// Closing it closes the active document; it stays open while a document does.
using System.Windows.Forms;

namespace Word
{
    /// <summary>
    /// Polls the active document every 200 ms and redraws the text only when it changed; closing
    /// the window closes that document without saving it.
    /// </summary>
    class WordWindow : Form
    {
        public WordWindow(Application application)
        {
            mApplication = application;

            Text = "Word";
            Width = 640;
            Height = 480;
            mName.Dock = DockStyle.Top;
            mText.Dock = DockStyle.Fill;
            mText.Multiline = true;
            mText.ReadOnly = true;
            mText.ScrollBars = ScrollBars.Both;
            mClose.Dock = DockStyle.Bottom;
            mClose.Text = "Close";
            mClose.Click += delegate { Close(); };
            Controls.Add(mText);
            Controls.Add(mName);
            Controls.Add(mClose);

            mTimer.Interval = 200;
            mTimer.Tick += delegate { ShowActiveDocument(); };
            mTimer.Start();
        }

        void ShowActiveDocument()
        {
            Document doc = mApplication.ActiveDocument;
            string text = doc == null ? "" : doc.Text;
            mName.Text = doc == null ? "" : doc.FullName;
            if (text != mShownText)
                mText.Text = mShownText = text;
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            Document doc = mApplication.ActiveDocument;
            if (doc != null)
                doc.Close(false);

            e.Cancel = mApplication.ActiveDocument != null;
            base.OnFormClosing(e);
        }

        private Application mApplication;
        private Label mName = new Label();
        private TextBox mText = new TextBox();
        private Button mClose = new Button();
        private Timer mTimer = new Timer();
        private string mShownText;
    }
}
