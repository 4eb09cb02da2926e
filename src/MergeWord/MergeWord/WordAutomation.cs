using System;

using System.Diagnostics;

namespace MergeWord
{
    internal class WordAutomation
    {
        public object GetWordApplication()
        {
            if (mWordApplication != null)
                return mWordApplication;

            Exception error = new Exception("You must have Microsoft Word installed to perform this operation.");

            try
            {
                // MERGEWORD_WORD_APPLICATION: an assembly-qualified type to create instead of Word's ProgID
                string appTypeName = Environment.GetEnvironmentVariable("MERGEWORD_WORD_APPLICATION");
                Type appType = appTypeName == null ? Type.GetTypeFromProgID("Word.Application") : Type.GetType(appTypeName);

                mWordApplication = Activator.CreateInstance(appType);

                if (mWordApplication == null)
                    throw error;

                return mWordApplication;
            }
            catch (Exception ex)
            {
                Trace.TraceError("error creating Word.Application object: " + ex.Message);
#if DEBUG
                Trace.TraceInformation(ex.StackTrace);
#endif
                throw error;
            }
        }

#region private members
        object mWordApplication = null;
#endregion
    }
}
