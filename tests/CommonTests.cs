/*
 * Unit tests for the command-line parser, ComparisonArguments and the per-thread ComparisonInfo
 * store. The parser tests show three things: commands match whatever their case, each file value
 * becomes an absolute file Uri, and bad values surface as ArgumentException. Each Parse call
 * builds a new parser, so these tests share no state. Only ComparisonInfo keeps state, per thread,
 * and its test clears it at the end.
 */
using System;
using System.IO;
using System.Threading;
using Taldetix.Presentation.Compare.Common;
using Xunit;

namespace Taldetix.Presentation.Compare.Common.Tests
{
	public class CommandLineParserTests
	{
		/// <summary>
		/// Subclass that makes _showHelp readable as a property for the help tests.
		/// </summary>
		class HelpParser : CommandLineParser
		{
			public HelpParser(params string[] args) : base(args) { }
			public bool ShowHelp { get { return _showHelp; } }
		}

		static CommandLineArguments Parse(params string[] args)
		{
			return new CommandLineParser(args).Arguments;
		}

		[Fact]
		public void ParsesEveryValuedCommandAndSwitch()
		{
			// The mixed-case commands show that matching ignores case. Values that start with a
			// slash, such as /c/l.wpf, are still taken as file names because they follow a valued
			// command.
			CommandLineArguments a = Parse("/LOAD", "/c/l.wpf", "/Save", "/c/s.wpf", "/original", "/c/o.ppt",
				"/MODIFIED", "/c/m.ppt", "/theme", "Detect All", "/report", "/c/r.pdf",
				"/ShowSelector", "/close", "/NoSplash", "/noapply", "/Restart", "/RWL");
			Assert.Equal(new Uri("file:///c/l.wpf"), a.ComparisonLoadFile);
			Assert.Equal(new Uri("file:///c/s.wpf"), a.ComparisonSaveFile);
			Assert.Equal(new Uri("file:///c/o.ppt"), a.OriginalFile);
			Assert.Equal(new Uri("file:///c/m.ppt"), a.ModifiedFile);
			Assert.Equal("Detect All", a.ComparisonThemeName);
			Assert.Equal(new Uri("file:///c/r.pdf"), a.ReportFile);
			Assert.True(a.ShowSelector && a.AutoClose && a.NoSplash && a.NoApply && a.Restart && a.ResetWindowLayout);
			// /RWL and /resetwindowlayout are two spellings of the same switch.
			Assert.True(Parse("/resetwindowlayout").ResetWindowLayout);
		}

		[Fact]
		public void LoneWpfArgumentIsLoaded()
		{
			Assert.Equal(new Uri("file:///c/l.wpf"), Parse("/c/l.wpf").ComparisonLoadFile);
			// A .wpf path alone is taken as the file to load, but not when it comes with another
			// argument such as /close.
			Assert.Null(Parse("/c/l.wpf", "/close").ComparisonLoadFile);
		}

		[Fact]
		public void OneDocumentLeavesTheOtherToPrompt()
		{
			// Naming only one document sets the other to SpecialUris.PromptUser.
			Assert.Equal(SpecialUris.PromptUser, Parse("/original", "/c/o.ppt").ModifiedFile);
			Assert.Equal(SpecialUris.PromptUser, Parse("/modified", "/c/m.ppt").OriginalFile);
		}

		[Fact]
		public void RelativeNameBecomesAbsoluteFileUri()
		{
			Uri u = Parse("/report", "r.pdf").ReportFile;
			Assert.True(u.IsFile);
			// A relative name is resolved against the current directory, as Path.GetFullPath does.
			Assert.Equal(Path.GetFullPath("r.pdf"), u.LocalPath);
		}

		[Theory]
		[InlineData("/load", "comparison")]
		[InlineData("/modified", "modified")]
		public void EmptyNameThrowsNamingTheKind(string command, string kind)
		{
			ArgumentException ex = Assert.Throws<ArgumentException>(() => Parse(command, ""));
			// The message names the file kind: /load reports a comparison file and /modified a
			// modified file.
			Assert.Contains("Invalid " + kind + " file name", ex.Message);
		}

		[Fact]
		public void HelpSwitchSetsShowHelp()
		{
			Assert.True(new HelpParser("/?").ShowHelp);
			Assert.True(new HelpParser("/HELP").ShowHelp);
			Assert.False(new HelpParser("/close").ShowHelp);
		}

		[Fact]
		public void HelpTextCarriesAppName()
		{
			string text = CommandLineParser.GetHelpText("Compare");
			Assert.Contains("Compare.exe /load", text);
			Assert.Contains("/report <pdf report file name>", text);
		}
	}

	public class ComparisonArgumentsTests
	{
		static readonly Uri O = new Uri("file:///c/o.ppt"), M = new Uri("file:///c/m.ppt");

		[Fact]
		public void FullySpecifiedByLoadFileOrBothDocuments()
		{
			// Either a load file alone, or two documents where neither is PromptUser, makes the
			// comparison fully specified.
			Assert.True(new ComparisonArguments { ComparisonLoadFile = O }.IsComparisonFullySpecified);
			Assert.True(new ComparisonArguments { OriginalFile = O, ModifiedFile = M }.IsComparisonFullySpecified);
			Assert.False(new ComparisonArguments { OriginalFile = O, ModifiedFile = SpecialUris.PromptUser }.IsComparisonFullySpecified);
			Assert.False(new ComparisonArguments { OriginalFile = O }.IsComparisonFullySpecified);
		}

		[Fact]
		public void SwapDocumentsSwapsACopy()
		{
			ComparisonArguments a = new ComparisonArguments { OriginalFile = O, ModifiedFile = M, ComparisonThemeName = "t" };
			ComparisonArguments b = a.SwapDocuments();
			Assert.Equal(M, b.OriginalFile);
			Assert.Equal(O, b.ModifiedFile);
			Assert.Equal("t", b.ComparisonThemeName);
			// SwapDocuments returns a new object with the documents exchanged and the other fields
			// copied; the source keeps its values.
			Assert.Equal(O, a.OriginalFile);
			Assert.Equal(M, a.ModifiedFile);
		}
	}

	public class ComparisonInfoTests
	{
		[Fact]
		public void KeepsOneInfoPerThread()
		{
			ComparisonInfo mine = ComparisonInfo.GetInfoForThread();
			mine.OriginalFile = "o.ppt";
			Assert.Same(mine, ComparisonInfo.RetrieveInfoForThread());

			ComparisonInfo other = mine, otherRetrieved = mine;
			// The other thread gets null from RetrieveInfoForThread and a different object from
			// GetInfoForThread, which shows the info is kept per thread.
			Thread t = new Thread(() => { otherRetrieved = ComparisonInfo.RetrieveInfoForThread(); other = ComparisonInfo.GetInfoForThread(); });
			t.Start();
			t.Join();
			Assert.Null(otherRetrieved);
			Assert.NotSame(mine, other);

			ComparisonInfo.ClearInfoForThread();
			Assert.Null(ComparisonInfo.RetrieveInfoForThread());
			// After a clear, GetInfoForThread creates a fresh info rather than returning the old
			// one.
			Assert.Null(ComparisonInfo.GetInfoForThread().OriginalFile);
			ComparisonInfo.ClearInfoForThread();
		}
	}
}
