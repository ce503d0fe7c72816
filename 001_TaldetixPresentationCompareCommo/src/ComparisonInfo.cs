/*
 * Keeps one ComparisonInfo per managed thread in a static dictionary keyed by thread ID, with each
 * access locking that dictionary. GetInfoForThread creates the entry on first use and returns the
 * same object on later calls. RetrieveInfoForThread only reads and gives up at once if the lock is
 * busy. ClearInfoForThread removes the entry, so the next GetInfoForThread starts with empty
 * fields.
 */
using System.Collections.Generic;
using System.Threading;

namespace Taldetix.Presentation.Compare.Common
{
    // Some randomly useful bits of information that vary by thread.
    public class ComparisonInfo
    {
        public string OriginalFile, ModifiedFile, OriginalConvertedFile, ModifiedConvertedFile, RenderingSetXml;
        /// <summary>
        /// The private constructor means instances come only from GetInfoForThread.
        /// </summary>
        private ComparisonInfo() { }

        public static void ClearInfoForThread()
        {
            lock (_threadInfoDict)
            {
                int threadId = Thread.CurrentThread.ManagedThreadId;
                if (_threadInfoDict.ContainsKey(threadId))
                    _threadInfoDict.Remove(threadId);
            }
        }

        /// <summary>
        /// Does not block, returns null if nothing is there or we couldn't get access now.
        /// </summary>
        public static ComparisonInfo RetrieveInfoForThread()
        {
            ComparisonInfo ret;
            int threadId;
            if (Monitor.TryEnter(_threadInfoDict))
            {
                try
                {
                    threadId = Thread.CurrentThread.ManagedThreadId;
                    // TryGetValue leaves ret null when this thread has no entry.
                    _threadInfoDict.TryGetValue(threadId, out ret);
                }
                finally
                {
                    Monitor.Exit(_threadInfoDict);
                }
            }
            else
            {
                return null;
            }

            return ret;
        }

        public static ComparisonInfo GetInfoForThread()
        {
            lock (_threadInfoDict)
            {
                int threadId = Thread.CurrentThread.ManagedThreadId;
                if (!_threadInfoDict.ContainsKey(threadId))
                    _threadInfoDict.Add(threadId, new ComparisonInfo());
                return _threadInfoDict[threadId];
            }
        }
        static readonly Dictionary<int, ComparisonInfo> _threadInfoDict = new Dictionary<int, ComparisonInfo>();
    }

}
