/*
 * Parses the arguments with the inherited CommandLineParser constructor. It then prints the parse
 * error, or the help text, or the parsed values. For the values it copies them into a
 * ComparisonArguments, prints each one and says whether the comparison is fully specified. Exit
 * code 1 means the parse threw; every other path returns 0.
 */
using System;
using Taldetix.Presentation.Compare.Common;

namespace Taldetix.Presentation.Compare.Example
{
	// Parses its command line as the compare program does and prints what it found.
	class Program : CommandLineParser
	{
		Program(string[] args) : base(args) { }

		static int Main(string[] args)
		{
			Program parser;
			try
			{
				parser = new Program(args);
			}
			catch (ArgumentException ex)
			{
				Console.WriteLine(ex.Message);
				return 1;
			}
			// _showHelp is only reachable because Program derives from the parser, and help wins
			// over printing the arguments.
			if (parser._showHelp)
			{
				Console.Write(GetHelpText("Example"));
				return 0;
			}
			CommandLineArguments a = parser.Arguments;
			ComparisonArguments c = new ComparisonArguments
			{
				OriginalFile = a.OriginalFile, ModifiedFile = a.ModifiedFile,
				ComparisonLoadFile = a.ComparisonLoadFile, ComparisonSaveFile = a.ComparisonSaveFile,
				ComparisonThemeName = a.ComparisonThemeName, ReportFile = a.ReportFile,
				ResetWindowLayout = a.ResetWindowLayout, ShowSelector = a.ShowSelector,
				NoSplash = a.NoSplash, AutoClose = a.AutoClose
			};
			Console.WriteLine("Original:   " + c.OriginalFile);
			Console.WriteLine("Modified:   " + c.ModifiedFile);
			Console.WriteLine("Load:       " + c.ComparisonLoadFile);
			Console.WriteLine("Save:       " + c.ComparisonSaveFile);
			Console.WriteLine("Theme:      " + c.ComparisonThemeName);
			Console.WriteLine("Report:     " + c.ReportFile);
			// NoApply and Restart are read from the parsed arguments a, since the initializer
			// above does not copy them into c.
			Console.WriteLine("Switches:   showselector={0} close={1} nosplash={2} noapply={3} restart={4} resetwindowlayout={5}",
				c.ShowSelector, c.AutoClose, c.NoSplash, a.NoApply, a.Restart, c.ResetWindowLayout);
			Console.WriteLine("Fully specified: " + c.IsComparisonFullySpecified);
			return 0;
		}
	}
}
