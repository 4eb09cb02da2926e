/*
 * Holds the three document paths of one merge, each turned into an absolute path against the
 * current directory when constructed, so later file checks and the output-name match use full
 * paths.
 */
using System.IO;

namespace MergeWord
{
    class MergeParameters
    {
        public string SourceDocument
        {
            get { return mSourceDoc; }
        }

        public string DestinationDocument
        {
            get { return mDstDoc; }
        }

        public string OutputDocument
        {
            get { return mOutputDoc; }
        }

        public MergeParameters(string sourceDoc, string dstDoc, string outputDoc)
        {
            mSourceDoc = Path.GetFullPath(sourceDoc);
            mDstDoc = Path.GetFullPath(dstDoc);
            mOutputDoc = Path.GetFullPath(outputDoc);
        }

        private string mSourceDoc;
        private string mDstDoc;
        private string mOutputDoc;
    }
}
