/*
 * Finds the window of the Word instance started by this run, brings it to the foreground, and
 * serves as the owner window of message boxes. Initialize records the main window handles of
 * processes whose main window has class "OpusApp". CaptureWordWindowHandle later takes the first
 * such handle absent from that list, so Initialize must run before Word is started. Handle stays
 * zero until a new window is captured.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Text;
using System.Collections.Generic;
using System.Windows.Forms;

namespace MergeWord
{
    class WordHandler : IWin32Window
    {
        /// <summary>
        /// Variables
        /// </summary>
        List<IntPtr> mPreviousOfficeInstances;

        /// <summary>
        /// Exposing "SetForegroundWindow" on user32.dll API
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

        IntPtr mWindowHandle;
        public void Initialize()
        {
            mPreviousOfficeInstances = GetOfficeInstances();
        }

        public IntPtr Handle
        {
            get { return mWindowHandle; }
        }

        public void CaptureWordWindowHandle()
        {
            List<IntPtr> newOfficeInstances = GetNewOfficeInstances(mPreviousOfficeInstances);

            if (newOfficeInstances.Count > 0)
            {
                // When several new Word windows exist, the first in process enumeration order
                // wins; when none exist, the handle keeps its earlier value.
                mWindowHandle = newOfficeInstances[0];
                Trace.TraceInformation("Captured window handle {0}", mWindowHandle.ToString());
            }
        }

        public void BringToFront()
        {
            // call the SetForegroundWindow funcion with the recorded handle as parameter
            if (mWindowHandle != IntPtr.Zero)
            {
                SetForegroundWindow(mWindowHandle);
            }
        }

        private static bool CheckClassName(IntPtr hWnd, string className)
        {
            int numRet;

            StringBuilder ClassName = new StringBuilder(100);

            // Get the Class Name
            numRet = GetClassName(hWnd, ClassName, ClassName.Capacity);
            // GetClassName returns the number of characters copied, or zero when it fails, e.g.
            // for a process without a main window, whose handle is zero; the match below is
            // case-sensitive.
            if (numRet != 0)
            {
                // if the classname matches the required so return true else false
                return string.Compare(ClassName.ToString(), className, false) == 0;
            }

            return false;
        }

        private List<IntPtr> GetOfficeInstances()
        {
            List<IntPtr> ret = new List<IntPtr>();

            // get all the running processes
            foreach (Process p in Process.GetProcesses())
            {
                // check the main window belongs to Word
                if (CheckClassName(p.MainWindowHandle, "OpusApp"))
                {
                    // record its handle
                    ret.Add(p.MainWindowHandle);
                }
            };
            return ret;
        }

        private List<IntPtr> GetNewOfficeInstances(List<IntPtr> previousOfficeInstances)
        {
            List<IntPtr> ret = new List<IntPtr>();

            // get all the running processes
            foreach (Process p in Process.GetProcesses())
            {
                // A null previous list makes every OpusApp window count as new; otherwise a window
                // is new only if its handle was not in the snapshot.
                if ((previousOfficeInstances == null || !previousOfficeInstances.Contains(p.MainWindowHandle))
                    && CheckClassName(p.MainWindowHandle, "OpusApp"))
                {
                    ret.Add(p.MainWindowHandle);
                }
            };
            return ret;
        }
    }
}
