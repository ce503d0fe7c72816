/*
 * Tests CDIntfControl together with PDFDocumentControl printing to it. Each test instance
 * registers a printer under a fresh unique name, sends its output to a new temporary folder as
 * out.pdf, and opens a three-page in.pdf. Dispose releases the printer and removes the folder.
 * Results are checked through the text of out.pdf or, for events, through the list that
 * PrintAndPump collects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using CDIntf;
using Xunit;

namespace CDIntf.Tests
{
	public class PrinterTests : IDisposable
	{
		readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
		readonly CDIntfControl printer = new CDIntfControl();
		readonly PDFDocumentControl doc = new PDFDocumentControl();
		readonly string name = "Printer " + Guid.NewGuid();

		public PrinterTests()
		{
			Assert.True(printer.PDFDriverInit(name));
			printer.DefaultDirectory = dir;
			printer.DefaultFileName = "out.pdf";
			doc.Open(Pdf.Make(Path.Combine(dir, "in.pdf"), "One", "Two", "Three"), "");
		}

		public void Dispose()
		{
			printer.Dispose();
			Directory.Delete(dir, true);
		}

		string Printed { get { return Pdf.Text(Path.Combine(dir, "out.pdf")); } }

		[Fact]
		public void SettingsReadBackAndDefaultConfigResetsThem()
		{
			printer.FileNameOptions = 3;
			printer.ImageOptions = 2;
			printer.PrinterLanguage = 9;
			printer.HorizontalMargin = 10;
			printer.VerticalMargin = 20;
			printer.SetPaperSize = 9;
			printer.SetOrientation = 2;
			printer.JPEGCompression = 1;
			printer.JPegLevel = 7;
			printer.SetSimPostscript(true);
			// FileNameOptions is read back through GetPrinterParamInt("options"), so both reach
			// the same setting.
			Assert.Equal(new object[] { 3, dir, "out.pdf", 2, 9, 10, 20, 9, 2, 1, 7 }, new object[] { printer.GetPrinterParamInt("options"),
				printer.DefaultDirectory, printer.DefaultFileName, printer.ImageOptions, printer.PrinterLanguage, printer.HorizontalMargin,
				printer.VerticalMargin, printer.SetPaperSize, printer.SetOrientation, printer.JPEGCompression, printer.JPegLevel });
			Assert.Equal(0, printer.GetPrinterParamInt("unknown"));
			Assert.True(printer.SetDefaultConfig());
			// SetDefaultConfig puts the options, directory, image options and margins back to zero
			// or an empty string.
			Assert.Equal(new object[] { 0, "", 0, 0 }, new object[] { printer.FileNameOptions, printer.DefaultDirectory, printer.ImageOptions, printer.HorizontalMargin });
		}

		[Fact]
		public void ControlWithoutDriverGivesNothing()
		{
			// Without PDFDriverInit, the calls below return false, null or 0 without throwing.
			var none = new CDIntfControl();
			Assert.False(none.PDFDriverInit(""));
			Assert.False(none.SetPrinterParamString("File Name", "x"));
			Assert.Null(none.DefaultFileName);
			Assert.Equal(0, none.JPegLevel);
			Assert.False(none.SetDefaultPrinter());
			Assert.False(none.CaptureEvents(true));
			Assert.Equal(0, none.BatchConvert(Path.Combine(dir, "in.pdf")));
		}

		[Fact]
		public void PrintWritesThePageRangeTimesCopies()
		{
			Assert.True(doc.Print(name, 2, 3, 2));
			// Pages 2 to 3 with 2 copies print the range twice in order: Two, Three, Two, Three. A
			// range past the third page, an unknown printer or an empty file name each make Print
			// return false.
			Assert.Equal("Two\n\fThree\n\fTwo\n\fThree\n", Printed);
			Assert.False(doc.Print(name, 3, 4, 1));
			Assert.False(doc.Print("No such printer", 1, 1, 1));
			Assert.Contains("No such printer", printer.GetLastErrorMsg());
			printer.DefaultFileName = "";
			Assert.False(doc.Print(name, 1, 1, 1));
		}

		[Fact]
		public void DefaultPrinterTakesAnEmptyPrinterName()
		{
			Assert.True(printer.SetDefaultPrinter());
			Assert.True(doc.Print("", 1, 1, 1));
			Assert.Equal("One\n", Printed);
			Assert.True(printer.RestoreDefaultPrinter());
			File.Delete(Path.Combine(dir, "out.pdf"));
			// After RestoreDefaultPrinter an empty name no longer reaches this printer, so no
			// out.pdf appears.
			doc.Print("", 1, 1, 1);
			Assert.False(File.Exists(Path.Combine(dir, "out.pdf")));
		}

		[Fact]
		public void WatermarkIsOnEveryPrintedPage()
		{
			Assert.Equal(1, printer.SetWatermark("DRAFT", "Arial", 30, 90, 0xFF, 100, 400, true));
			doc.Print(name, 1, 2, 1);
			// Printing pages 1 to 2 gives two DRAFT matches, one per page.
			Assert.Equal(2, Regex.Matches(Printed, "DRAFT").Count);
		}

		[Fact]
		public void BatchConvertPrintsAFile()
		{
			Assert.NotEqual(0, printer.BatchConvert(Pdf.Make(Path.Combine(dir, "b.pdf"), "Batch")));
			Assert.Equal("Batch\n", Printed);
			File.WriteAllText(Path.Combine(dir, "c.pdf"), "no pdf");
			// BatchConvert returns nonzero on success and 0 for a file that is not a PDF.
			Assert.Equal(0, printer.BatchConvert(Path.Combine(dir, "c.pdf")));
		}

		[Fact]
		public void EnablePrinterRefuses()
		{
			Assert.False(printer.EnablePrinter("Company", "CODE-1234"));
		}

		/// <summary>
		/// Attaches the caller's handlers before the shared ones, then prints the first two pages.
		/// It pumps messages up to 200 times with 10 ms sleeps, about two seconds, until EndDocPost
		/// is recorded.
		/// </summary>
		List<string> PrintAndPump(Action<CDIntfControl, List<string>> handlers)
		{
			var events = new List<string>();
			handlers(printer, events);
			printer.EnabledPre += () => events.Add("EnabledPre");
			printer.StartDocPre += () => events.Add("StartDocPre");
			printer.EndDocPost += (job, dc) => events.Add("EndDocPost");
			doc.Print(name, 1, 2, 1);
			for (int i = 0; i < 200 && !events.Contains("EndDocPost"); i++)
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(10);
			}
			return events;
		}

		[Fact]
		public void CapturedPrintRaisesTheEventsInOrder()
		{
			Assert.True(printer.CaptureEvents(true));
			var events = PrintAndPump((p, e) =>
			{
				p.StartDocPost += (job, dc) => e.Add("StartDocPost " + (job > 0));
				p.StartPage += (job, dc) => e.Add("StartPage " + (dc != IntPtr.Zero));
				p.EndPage += (job, dc) => e.Add("EndPage");
				p.EndDocPre += (job, dc) => e.Add("EndDocPre");
			});
			// Two pages give StartPage and EndPage twice between StartDocPost and EndDocPre. The
			// job number is positive and each device context handle is non-null.
			Assert.Equal(new[] { "EnabledPre", "StartDocPre", "StartDocPost True", "StartPage True", "EndPage", "StartPage True", "EndPage",
				"EndDocPre", "EndDocPost" }, events);
			Assert.True(printer.CaptureEvents(false));
			// With capture off no event arrives, so the pump runs all 200 rounds.
			Assert.Empty(PrintAndPump((p, e) => { }));
		}

		[Fact]
		public void BookmarksFromStartPageGoIntoThePrintedFile()
		{
			printer.CaptureEvents(true);
			PrintAndPump((p, e) => p.StartPage += (job, dc) =>
			{
				int top = p.SetBookmark(dc, 0, "Page top");
				// A child bookmark gets an id greater than its parent's.
				Assert.True(p.SetBookmark(dc, top, "Child") > top);
			});
			string file = File.ReadAllText(Path.Combine(dir, "out.pdf"), Pdf.Latin1);
			Assert.Equal(2, Regex.Matches(file, @"/Title \(Page top\)").Count);
			string parent = Regex.Match(file, @"(\d+) 0 obj\s*<<[^\n]*/Title \(Page top\)").Groups[1].Value;
			// The Child outline entry's /Parent must be the object that holds the first Page top
			// title.
			Assert.Matches(@"/Parent " + parent + @" 0 R[^\n]*/Title \(Child\)", file);
			// A handle made here, rather than one passed in by an event, gives -1.
			Assert.Equal(-1, printer.SetBookmark(new IntPtr(0x7FFF0001), 0, "Lost"));
		}
	}
}
