using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using Xunit;

namespace MergeWord.Tests
{
    public class MergeTests : IDisposable
    {
        public MergeTests()
        {
            // A folder of its own per test, so runs never share files; Dispose deletes it.
            mFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            mSource = Path.Combine(mFolder, "theirs.txt");
            mDestination = Path.Combine(mFolder, "mine.txt");
            mOutput = Path.Combine(mFolder, "result.txt");
            Directory.CreateDirectory(mFolder);
            // Lines two and three differ from the destination's, which gives the two pending
            // changes the tests expect.
            File.WriteAllLines(mSource, new string[] { "one", "two", "three" });
            File.WriteAllLines(mDestination, new string[] { "one", "2", "3" });
            Environment.SetEnvironmentVariable("MERGEWORD_WORD_APPLICATION", "Word.Application, Word");
        }

        public void Dispose()
        {
            // The variable and the default culture are process-wide, so they are reset here or
            // later tests would inherit them.
            Environment.SetEnvironmentVariable("MERGEWORD_WORD_APPLICATION", null);
            CultureInfo.DefaultThreadCurrentCulture = null;
            Directory.Delete(mFolder, true);
        }

        [Fact]
        public void IdenticalDocumentsMergeAndEndOnClose()
        {
            Thread merge = StartMerge(mSource);
            CloseWordWindow();
            Assert.True(merge.Join(TimeSpan.FromSeconds(10)), "MergeWord did not end");
            Assert.Equal(File.ReadAllLines(mSource), File.ReadAllLines(mOutput));
        }

        [Fact]
        public void PendingChangesAreAcceptedOrRejectedOnClose()
        {
            // Cancel keeps the result open and MergeWord waiting; closing again asks again, Yes accepts them all
            Thread merge = StartMerge(mDestination);
            CloseWordWindow();
            Assert.Equal(new string[] { "one", "[-2-][+two+]", "[-3-][+three+]" }, File.ReadAllLines(mOutput));
            Assert.StartsWith("The result document has 2 pending changes.", ProgramTests.Answer("Cancel"));
            // A Join that times out shows MergeWord is still waiting.
            Assert.False(merge.Join(TimeSpan.FromSeconds(1)), "MergeWord ended on Cancel");
            CloseWordWindow();
            Assert.StartsWith("The result document has 2 pending changes.", ProgramTests.Answer("Yes"));
            Assert.True(merge.Join(TimeSpan.FromSeconds(10)), "MergeWord did not end");
            Assert.Equal(File.ReadAllLines(mSource), File.ReadAllLines(mOutput));

            // No rejects them all
            merge = StartMerge(mDestination);
            CloseWordWindow();
            ProgramTests.Answer("No");
            Assert.True(merge.Join(TimeSpan.FromSeconds(10)), "MergeWord did not end");
            Assert.Equal(File.ReadAllLines(mDestination), File.ReadAllLines(mOutput));
        }

        [Fact]
        public void VersionChoosesHowToMerge()
        {
            // Every later merge in this test creates a VersionedWord, so the names of closed
            // documents get recorded.
            Environment.SetEnvironmentVariable("MERGEWORD_WORD_APPLICATION", typeof(VersionedWord).AssemblyQualifiedName);

            // Before Word 2000 the destination is compared in place and saved as the result
            Assert.Equal(new string[] { mOutput }, ClosedDocuments("8.0"));
            // 2000 and 2001 compare into a new document and leave the destination open
            Assert.Equal(new string[] { mOutput, mSource }, ClosedDocuments("9.0"));
            // From 2002 on the destination is closed first
            Assert.Equal(new string[] { mSource, mOutput }, ClosedDocuments("10.0"));
            Assert.Equal(new string[] { mSource, mOutput }, ClosedDocuments("12.0"));
            // Word's version reads the same where the decimal separator is a comma
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
            Assert.Equal(new string[] { mOutput }, ClosedDocuments("8.0"));
        }

        // Merges identical documents in Word of that version, closes the result as the user does, then what
        // stays open; returns the names of the documents closed, in their order
        List<string> ClosedDocuments(string version)
        {
            // Set before the merge, since each VersionedWord reads it in its constructor.
            VersionedWord.sVersion = version;
            Thread merge = StartMerge(mSource);
            CloseWordWindow();
            Assert.True(merge.Join(TimeSpan.FromSeconds(10)), "MergeWord did not end");

            // The instance MergeWord created for this merge, as each construction replaces it.
            VersionedWord word = VersionedWord.sLatest;
            if (word.ActiveDocument != null)
                CloseWordWindow();
            // Waits up to 5 s (100 × 50 ms) for the window thread to close what stayed open.
            for (int i = 0; i < 100 && word.ActiveDocument != null; i++)
                Thread.Sleep(50);
            return word.Closed;
        }

        // Runs the merge of the source into that destination as Program does, on a thread of its own
        Thread StartMerge(string destination)
        {
            // Without this, the wait in CloseWordWindow could see the previous merge's result and
            // click too early.
            File.Delete(mOutput);
            Thread merge = new Thread(new MergeWord(new MergeParameters(mSource, destination, mOutput)).PerformMerge);
            merge.IsBackground = true;
            merge.Start();
            return merge;
        }

        // Clicks Close in the Word stand-in's window once the result is saved
        void CloseWordWindow()
        {
            // Up to 10 s (200 × 50 ms); if nothing is saved by then it clicks anyway, and
            // WaitForForm fails if no window is shown.
            for (int i = 0; i < 200 && !(File.Exists(mOutput) && new FileInfo(mOutput).Length > 0); i++)
                Thread.Sleep(50);

            ProgramTests.Click(ProgramTests.WaitForForm("WordWindow"), "Close");
        }

        private string mFolder;
        private string mSource;
        private string mDestination;
        private string mOutput;
    }

    // Word of the version a test sets, recording the name of each document it is asked to close
    public class VersionedWord : Word.Application
    {
        public VersionedWord()
        {
            Version = sVersion;
            sLatest = this;
            // Runs before the close can be cancelled, so it records every request to close, in
            // order.
            DocumentBeforeClose += (Word.Document doc, ref bool cancel) => Closed.Add(doc.FullName);
        }

        public List<string> Closed = new List<string>();
        public static string sVersion;
        public static VersionedWord sLatest;
    }
}
