using System.Collections.Generic;
using System.Threading;

namespace Taldetix.Presentation.Compare.Common
{
    // Some randomly useful bits of information that vary by thread.
    public class ComparisonInfo
    {
        public string OriginalFile, ModifiedFile, OriginalConvertedFile, ModifiedConvertedFile, RenderingSetXml;
        private ComparisonInfo() { }

        public static void ClearInfoForThread()
        {
            lock (_threadInfoDict)
            {
                int currentK = Thread.CurrentThread.ManagedThreadId;
                if (_threadInfoDict.ContainsKey(currentK))
                    _threadInfoDict.Remove(currentK);
            }
        }

        /// <summary>
        /// Does not block, returns null if nothing is there or we couldn't get access now.
        /// </summary>
        public static ComparisonInfo RetrieveInfoForThread()
        {
            ComparisonInfo ret;
            int currentK;
            if (Monitor.TryEnter(_threadInfoDict))
            {
                try
                {
                    currentK = Thread.CurrentThread.ManagedThreadId;
                    _threadInfoDict.TryGetValue(currentK, out ret);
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
                int currentK = Thread.CurrentThread.ManagedThreadId;
                if (!_threadInfoDict.ContainsKey(currentK))
                    _threadInfoDict.Add(currentK, new ComparisonInfo());
                return _threadInfoDict[currentK];
            }
        }
        static readonly Dictionary<int, ComparisonInfo> _threadInfoDict = new Dictionary<int, ComparisonInfo>();
    }

}
