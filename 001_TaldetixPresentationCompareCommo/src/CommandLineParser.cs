/*
 * Turns command-line arguments into a CommandLineArguments object in one pass inside the
 * constructor. A switch either sets a flag at once or selects which field the next non-switch
 * argument fills. After that value is taken, the pending selection resets. File values go through
 * getUri, which yields an absolute URI or throws ArgumentException. GetHelpText builds usage text
 * separately from parsing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;


namespace Taldetix.Presentation.Compare.Common
{
	public class CommandLineParser
	{
		public readonly CommandLineArguments Arguments = new CommandLineArguments();
		/// <summary>
		/// Set when /help or /? appears anywhere; it is protected, so only this class and
		/// subclasses can read it.
		/// </summary>
		protected readonly bool _showHelp;

		private enum Command
		{
			none,
			load,
			save,
			original,
			modified,
			theme,
			report
		}

		public CommandLineParser(IEnumerable<string> args)
		{
			// New behavior: we'll auto-detect a single wpf file name argument and treat it as the load file (load the wpf as a comparison)
			Command command = IsLoadingWpf(args.ToList()) ? Command.load : Command.none;

			// Switches match without regard to case via ToLowerInvariant, but values are passed on
			// with their original case.
			foreach (string arg in args)
			{
				switch (arg.ToLowerInvariant())
				{
					case "/help":
					case "/?":
						_showHelp = true;
						break;

					case "/load":
						command = Command.load;
						break;

					case "/save":
						command = Command.save;
						break;

					case "/original":
						command = Command.original;
						break;

					case "/modified":
						command = Command.modified;
						break;

                    case "/theme":
                        command = Command.theme;
					    break;

					case "/resetwindowlayout" :
					case "/rwl":
                        Arguments.ResetWindowLayout = true;
					    break;

                    case "/report":
                        command = Command.report;
                        break;

					case "/showselector":
						Arguments.ShowSelector = true;
						break;

					case "/close":
						Arguments.AutoClose = true;
						break;

					case "/nosplash":
						Arguments.NoSplash = true;
						break;

					case "/noapply":
						Arguments.NoApply = true;
						break;

					case "/restart":
						Arguments.Restart = true;
						break;

					// Any unrecognized token is treated as a value, even one starting with a
					// slash; with no pending command it is dropped.
					default:
						switch (command)
						{
							case Command.load:
								Arguments.ComparisonLoadFile = getUri(arg, "comparison");
								break;

							case Command.save:
								Arguments.ComparisonSaveFile = getUri(arg, "save");
								break;

							case Command.original:
								Arguments.OriginalFile = getUri(arg, "original");
						        // Naming only one side marks the other as PromptUser, e.g.
						        // /original a.ppt leaves ModifiedFile as the sentinel unless a
						        // later /modified overwrites it.
						        if (Arguments.ModifiedFile == null) Arguments.ModifiedFile = SpecialUris.PromptUser;
							    break;

							case Command.modified:
								Arguments.ModifiedFile = getUri(arg, "modified");
                                if (Arguments.OriginalFile == null) Arguments.OriginalFile = SpecialUris.PromptUser;
                                break;

                            case Command.theme:
                                Arguments.ComparisonThemeName = arg;
							    break;

						    case Command.report:
                                Arguments.ReportFile = getUri(arg, "report");
						        break;
						}
						// Resetting here lets each switch take one value, so in /load a.wpf b.wpf
						// the second name is ignored.
						command = Command.none;
						break;
				}
			}
		}

        private static bool IsLoadingWpf(List<string> args)
        {
            // True only when exactly one argument is given and its lowercased extension is .wpf,
            // so a lone X.WPF starts in load mode.
            return args.Count == 1 ? String.Equals(System.IO.Path.GetExtension(args[0])?.ToLower(), ".wpf") : false;
        }

		private static Uri getUri(string file, string description)
		{
			try
			{
				// some browsers ignore the " when creating a URI for a local file, meaning that c:\ becomes c:/ which fails when we decode it in
				// the new file constructor, so we need to do the replace the other way around
				if (file.StartsWith("file://"))
				{
					file = file.Replace("\\", "/");
				}

				Uri u;
				try
				{
					u = new Uri(file, true);
					if (!u.IsAbsoluteUri)
					{
						u = new Uri(Path.GetFullPath(file), true);
					}
				}
				catch (UriFormatException)
				{
					// Strings the Uri parser rejects are retried as file system paths.
					u = new Uri(Path.GetFullPath(file), true);
				}

				return u;
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("invalid Uri on command line : " + ex);
				// Any failure, including one from GetFullPath, is logged and rethrown naming the
				// option, so the constructor itself throws on a bad file value.
				throw new ArgumentException("Invalid " + description + " file name", "file");
			}
		}

		/// <summary>Display information about the command line.</summary>
		public static string GetHelpText(string appName)
		{
			// appName is placed before .exe in the example lines.
			StringBuilder sb = new StringBuilder();
			sb.AppendLine("Parameters:");
			sb.AppendLine("     /load <comparison file>");
			sb.AppendLine("     /original <presentation file>");
			sb.AppendLine("     /modified <presentation file>");
			sb.AppendLine("     /theme <comparison theme name>");
			sb.AppendLine("     /save <comparison file>");
            sb.AppendLine("     /report <pdf report file name>");
			sb.AppendLine("     /showselector");
			sb.AppendLine("     /resetwindowlayout");
			sb.AppendLine("     /noapply");
			sb.AppendLine("");
			sb.AppendLine("Examples:");
			sb.AppendFormat("     {0}.exe /load \"c:\\savedComparison.wpf\"", appName);
			sb.AppendLine();
			sb.AppendLine();
			sb.AppendFormat("     {0}.exe /original \"c:\\original.ppt\"", appName);
			sb.AppendLine();
			sb.AppendLine("                     /modified \"c:\\modified.ppt\"");
			sb.AppendLine("                     /theme \"Detect All Changes\"");
			sb.AppendLine("                     /save \"c:\\savedComparison.wpf\"");
			return sb.ToString();
		}
    }
}
