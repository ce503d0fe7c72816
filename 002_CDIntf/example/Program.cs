/*
 * Opens the first PDF, appends the second and saves the pair as appended.pdf in the output folder.
 * It then sends that file through a PDF printer driver that writes printed.pdf into the same
 * folder. The event handlers log each stage of the print job, and StartPage adds a bookmark named
 * Page 1, Page 2 and so on. Main succeeds only if EndDocPost is seen.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using CDIntf;

namespace CDIntf.Example
{
	// Appends one PDF to another and prints the result to a PDF printer, with a bookmark on each page.
	class Program
	{
		const string PrinterName = "CDIntf Example PDF";
		static readonly CDIntfControl printer = new CDIntfControl();

		/// <summary>
		/// Logs the control's last error message when a step returned false and passes ok through,
		/// so steps can be chained with ||.
		/// </summary>
		static bool Check(bool ok, string what)
		{
			if (!ok) Console.WriteLine(what + " failed: " + printer.GetLastErrorMsg());
			return ok;
		}

		static int Main(string[] args)
		{
			if (args.Length != 3)
			{
				Console.WriteLine("usage: Example first.pdf second.pdf output-folder");
				return 2;
			}
			string folder = Path.GetFullPath(args[2]), appended = Path.Combine(folder, "appended.pdf");
			PDFDocumentControl doc = new PDFDocumentControl();
			// The || chain stops at the first step that returns false, so the printed message
			// belongs to that step.
			if (!Check(doc.Open(args[0], ""), "Open") || !Check(doc.Append(args[1], ""), "Append")
				|| !Check(doc.Save(appended), "Save") || !Check(printer.PDFDriverInit(PrinterName), "PDFDriverInit"))
				return 1;
			doc.Close();
			printer.DefaultDirectory = folder;
			printer.DefaultFileName = "printed.pdf";
			printer.FileNameOptions = 3;

			bool done = false;
			int page = 0;
			printer.EnabledPre += () => Console.WriteLine("EnabledPre");
			printer.StartDocPre += () => Console.WriteLine("StartDocPre");
			printer.StartDocPost += (job, dc) => Console.WriteLine("StartDocPost, job " + job);
			printer.StartPage += (job, dc) => Console.WriteLine("StartPage, bookmark " + printer.SetBookmark(dc, 0, "Page " + ++page));
			printer.EndPage += (job, dc) => Console.WriteLine("EndPage");
			printer.EndDocPre += (job, dc) => Console.WriteLine("EndDocPre");
			printer.EndDocPost += (job, dc) => { Console.WriteLine("EndDocPost"); done = true; };
			if (!Check(printer.CaptureEvents(true), "CaptureEvents") || !Check(printer.BatchConvert(appended) != 0, "BatchConvert"))
				return 1;
			// Pumps messages up to 1000 times with 10 ms sleeps, about ten seconds, so captured
			// events can be delivered; the loop ends early once EndDocPost sets done.
			for (int i = 0; i < 1000 && !done; i++)
			{
				Application.DoEvents();
				Thread.Sleep(10);
			}
			printer.Dispose();
			Console.WriteLine(done ? "Printed to " + Path.Combine(folder, "printed.pdf") : "No EndDocPost came");
			return done ? 0 : 1;
		}
	}
}
