/*
 * Holds the settings for one comparison run, decides whether enough input is given to start
 * without asking the user, and can make a copy with the two documents exchanged.
 */
using System;

namespace Taldetix.Presentation.Compare.Common
{
    public class ComparisonArguments
    {
        public Uri OriginalFile;
        public Uri ModifiedFile;
        public Uri ComparisonLoadFile;
        public Uri ComparisonSaveFile;
        public string ComparisonThemeName;
        public Uri ReportFile;
        public bool ResetWindowLayout;
        public object RenderingSet;
        public bool ShowSelector;
        public bool NoSplash;
        public bool AutoClose;
        public bool IsAutoRecover;

        public bool IsComparisonFullySpecified
        {
            get
            {
                // Since && binds tighter than ||, a load file alone is enough; otherwise both
                // documents are needed, so an original without a modified file gives false.
                return IsSpecified(ComparisonLoadFile) || IsSpecified(OriginalFile) && IsSpecified(ModifiedFile);
            }
        }

        private bool IsSpecified(Uri uri)
        {
            // The PromptUser marker counts as not specified, just like null.
            if (null == uri || SpecialUris.PromptUser == uri)
            {
                return false;
            }

            return true;
        }

        public ComparisonArguments SwapDocuments()
        {
            // MemberwiseClone makes a shallow copy, so RenderingSet stays shared and this instance
            // keeps its own documents.
            ComparisonArguments args = MemberwiseClone() as ComparisonArguments;
            args.ModifiedFile = OriginalFile;
            args.OriginalFile = ModifiedFile;

            return args;
        }
    }
}
