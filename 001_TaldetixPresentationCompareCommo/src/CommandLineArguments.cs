/*
 * Holds what a command line asks for: flags as plain booleans and file targets as URIs, with a
 * shared sentinel URI marking a file the user must still choose.
 */
using System;

namespace Taldetix.Presentation.Compare.Common
{
	public static class SpecialUris
	{
		public static Uri PromptUser { get; } = new Uri("file://promptUser");
	}

	public class CommandLineArguments
	{
		public bool ShowSelector;
		public bool AutoClose;
        public bool NoSplash;
        public bool NoApply;
	    public bool Restart;
        public Uri ComparisonLoadFile;
        public Uri ComparisonSaveFile;
        public Uri OriginalFile;
        public Uri ModifiedFile;
	    public string ComparisonThemeName;
        public Uri ReportFile;
		public bool ResetWindowLayout;
	}
}
