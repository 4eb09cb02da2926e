// Plain stand-in for a Word document: plain text lines, whose revisions are the lines that differ
// from those of the document it was compared with or merged from.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Word
{
    /// <summary>
    /// Keeps the document as plain text lines, with its revisions as the lines that differ by index
    /// from a compared file, unlike Word, which keeps formatted content and a collection of
    /// Revision objects; Save writes the text with its marks rather than a Word file.
    /// </summary>
    public class Document
    {
        // Word's wdCompareTargetNew
        const int CompareTargetNew = 2;

        internal Document(Application application, string fullName, string[] lines)
        {
            mApplication = application;
            mFullName = fullName;
            mLines = lines;
        }

        public string FullName
        {
            get { return mFullName; }
        }

        // The numbers of the lines that differ
        public List<int> Revisions
        {
            get
            {
                List<int> revisions = new List<int>();
                for (int i = 0; mRevised != null && i < Math.Max(mLines.Length, mRevised.Length); i++)
                {
                    if (Line(mLines, i) != Line(mRevised, i))
                        revisions.Add(i);
                }
                return revisions;
            }
        }

        // The text, each line that differs marked as [-own line-][+compared line+]
        internal string Text
        {
            get
            {
                StringBuilder text = new StringBuilder();
                for (int i = 0; i < mLines.Length || (mRevised != null && i < mRevised.Length); i++)
                {
                    string own = Line(mLines, i);
                    string revised = mRevised == null ? own : Line(mRevised, i);
                    if (own == revised)
                        text.AppendLine(own);
                    else
                        text.AppendLine((own == null ? "" : "[-" + own + "-]") + (revised == null ? "" : "[+" + revised + "+]"));
                }
                return text.ToString();
            }
        }

        public void Compare(string name)
        {
            mRevised = File.ReadAllLines(name);
        }

        /// <summary>
        /// The stub ignores authorName, detectFormatChanges and ignoreAllComparisonWarnings, which
        /// Word applies to the comparison.
        /// </summary>
        public void Compare(string name, string authorName, int compareTarget, bool detectFormatChanges,
            bool ignoreAllComparisonWarnings)
        {
            if (compareTarget == CompareTargetNew)
                mApplication.Documents.Add(new Document(mApplication, "Document1", mLines)).Compare(name);
            else
                Compare(name);
        }

        public void Merge(string name)
        {
            Compare(name, null, CompareTargetNew, false, false);
        }

        public void Close(bool saveChanges)
        {
            if (mApplication.BeforeClose(this))
                return;

            if (saveChanges)
                Save();
            mApplication.Documents.Remove(this);
        }

        public void SaveAs(string fileName)
        {
            mFullName = fileName;
            Save();
        }

        public void Save()
        {
            File.WriteAllText(mFullName, Text);
        }

        public void AcceptAllRevisions()
        {
            if (mRevised != null)
                mLines = mRevised;
            mRevised = null;
        }

        public void RejectAllRevisions()
        {
            mRevised = null;
        }

        static string Line(string[] lines, int index)
        {
            return index < lines.Length ? lines[index] : null;
        }

        private Application mApplication;
        private string mFullName;
        private string[] mLines;
        private string[] mRevised;
    }
}
