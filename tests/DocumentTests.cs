/*
 * Tests PDFDocumentControl by building small PDFs with the Pdf helpers, running one operation and
 * checking the saved or exported file. The checks look at its extracted text, its raw or decoded
 * bytes, or its picture size. xUnit makes a new instance per test, so each test gets its own
 * temporary folder and control, and Dispose deletes the folder. Pdf.Text joins pages with form
 * feeds and returns null when the file cannot be opened.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using CDIntf;
using Xunit;

namespace CDIntf.Tests
{
	public class DocumentTests : IDisposable
	{
		readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
		readonly PDFDocumentControl doc = new PDFDocumentControl();

		string F(string name) { return Path.Combine(dir, name); }

		public void Dispose() { Directory.Delete(dir, true); }

		[DllImport("libc")]
		static extern int readlink(string path, byte[] target, int size);
		/// <summary>
		/// Reads where a /proc/self/fd entry points using the C library readlink, which ties this
		/// check to Linux. It yields an empty string when readlink returns -1.
		/// </summary>
		static string Link(string path) { var b = new byte[4096]; return Encoding.UTF8.GetString(b, 0, Math.Max(0, readlink(path, b, b.Length))); }

		[Fact]
		public void OpenSaveReopen()
		{
			Assert.True(doc.Open(Pdf.Make(F("a.pdf"), "Hello"), ""));
			Assert.True(doc.Save(F("b.pdf")));
			Assert.True(doc.Close());
			Assert.Equal("Hello\n", Pdf.Text(F("b.pdf")));
			Assert.True(doc.Open(F("a.pdf"), "") && doc.Open(F("b.pdf"), ""));
			// After b.pdf is opened on the same control, no open descriptor may still point at
			// a.pdf, so a second Open must release the first file.
			Assert.DoesNotContain(F("a.pdf"), Directory.GetFiles("/proc/self/fd").Select(fd => Link(fd)));
		}

		[Fact]
		public void OpenFailuresGiveFalseAndAMessage()
		{
			var intf = new CDIntfControl();
			Assert.False(doc.Open(F("missing.pdf"), ""));
			// The error is read through a separate CDIntfControl, so the test expects the last
			// error message to be shared across control instances.
			Assert.Contains("missing.pdf", intf.GetLastErrorMsg());
			File.WriteAllText(F("no.pdf"), "no pdf here");
			Assert.False(doc.Open(F("no.pdf"), ""));
			Assert.NotEmpty(intf.GetLastErrorMsg());
		}

		[Fact]
		public void ClosedControlCallsFail()
		{
			Assert.True(doc.Open(Pdf.Make(F("a.pdf"), "Hello"), ""));
			Assert.True(doc.Close());
			Assert.False(doc.Close());
			Assert.False(doc.Save(F("b.pdf")));
			Assert.False(doc.Append(F("a.pdf"), ""));
			Assert.False(doc.Linearize());
			Assert.False(doc.ExportToHTML(F("a.html"), acHtmlExportOptions.acHtmlExportOptionsSinglePage));
			Assert.False(new PDFDocumentControl().Save(F("c.pdf")));
		}

		[Fact]
		public void AppendAddsThePages()
		{
			doc.Open(Pdf.Make(F("a.pdf"), "One"), "");
			Assert.True(doc.Append(Pdf.Make(F("b.pdf"), "Two", "Three"), ""));
			doc.Save(F("c.pdf"));
			Assert.Equal("One\n\fTwo\n\fThree\n", Pdf.Text(F("c.pdf")));
		}

		[Theory]
		[InlineData(2, "Base\nOver\n\fBase\n", true)]
		[InlineData(1, "Base\nOver\n\fBase\nOver\n", false)]
		public void MergeLaysTheSourceOverOrUnderThePages(int options, string text, bool above)
		{
			doc.Open(Pdf.Make(F("a.pdf"), "Base", "Base"), "");
			// Make splits "\nOver" into an empty line at y 700 and Over at y 670, so the overlay
			// text sits below the Base line rather than on it.
			Assert.True(doc.Merge(Pdf.Make(F("b.pdf"), "\nOver"), "", options));
			doc.Save(F("c.pdf"));
			Assert.Equal(text, Pdf.Text(F("c.pdf")));
			string content = Pdf.Decoded(F("c.pdf"));
			// The source is drawn with a Do operator. Option 2 draws it after the Base text, so
			// above, and only on the first page. Option 1 draws it before, so under, and on every
			// page.
			Assert.Equal(above, content.IndexOf("(Base) Tj") < content.IndexOf(" Do"));
		}

		[Theory]
		[InlineData(false, "/R 2")]
		[InlineData(true, "/R 3")]
		public void EncryptedFileOpensOnlyWithAPassword(bool strong, string revision)
		{
			doc.Open(Pdf.Make(F("a.pdf"), "Secret"), "");
			Assert.True(strong ? doc.Encrypt128("owner", "user", 4) : doc.Encrypt("owner", "user", 4));
			doc.Save(F("b.pdf"));
			// /R 2 and /R 3 are PDF standard security handler revisions. Without a password the
			// file does not open, and either password opens it.
			Assert.Contains(revision, Pdf.Decoded(F("b.pdf")));
			Assert.Null(Pdf.Text(F("b.pdf")));
			Assert.Equal("Secret\n", Pdf.Text(F("b.pdf"), "user"));
			Assert.Equal("Secret\n", Pdf.Text(F("b.pdf"), "owner"));
		}

		[Fact]
		public void LinearizeAndOptimizeShowInTheSavedFile()
		{
			doc.Open(Pdf.Make(F("a.pdf"), "One", "Two"), "");
			Assert.True(doc.Linearize());
			doc.Optimize(1);
			doc.Save(F("b.pdf"));
			string saved = File.ReadAllText(F("b.pdf"), Pdf.Latin1);
			Assert.Contains("/Linearized", saved);
			// Linearize shows as a /Linearized entry in the raw file, and Optimize(1) shows as an
			// object stream in the decoded file.
			Assert.Contains("/Type /ObjStm", Pdf.Decoded(F("b.pdf")));
		}

		[Fact]
		public void ExportsToRtfAndExcelWriteTheText()
		{
			doc.Open(Pdf.Make(F("a.pdf"), "Name      Value", "{Two}"), "");
			Assert.True(doc.ExportToRTF(F("a.rtf"), acRtfExportOptions.acRtfExportOptionsFullRTF, true));
			string rtf = File.ReadAllText(F("a.rtf"));
			Assert.StartsWith("{\\rtf1", rtf);
			// The run of spaces became an RTF tab, pages are split by \page, and braces are
			// escaped.
			Assert.Contains("Name\\tab Value\\par\n\\page\n\\{Two\\}\\par", rtf);
			Assert.True(doc.ExportToEXCEL(F("a.xml"), acExcelExportOptions.acExcelExportOptionsMultipleSheets));
			string xml = File.ReadAllText(F("a.xml"));
			Assert.Contains("<Row><Cell><Data ss:Type=\"String\">Name</Data></Cell><Cell><Data ss:Type=\"String\">Value</Data></Cell></Row>", xml);
			// Splitting on <Worksheet and subtracting one counts the sheets: two pages give two
			// sheets here, and the single-sheet option gives one.
			Assert.Equal(2, xml.Split(new[] { "<Worksheet" }, StringSplitOptions.None).Length - 1);
			doc.ExportToEXCEL(F("b.xml"), acExcelExportOptions.acExcelExportOptionsSingleSheet);
			Assert.Contains("{Two}", File.ReadAllText(F("b.xml")));
			Assert.Equal(1, File.ReadAllText(F("b.xml")).Split(new[] { "<Worksheet" }, StringSplitOptions.None).Length - 1);
		}

		[Fact]
		public void ExportToHtmlWritesEachLayout()
		{
			doc.Open(Pdf.Make(F("a.pdf"), "One & one", "Two"), "");
			Assert.True(doc.ExportToHTML(F("s.html"), acHtmlExportOptions.acHtmlExportOptionsSinglePage));
			Assert.Contains("One &amp; one", File.ReadAllText(F("s.html")));
			Assert.Contains("Two", File.ReadAllText(F("s.html")));
			Assert.True(doc.ExportToHTML(F("m.html"), acHtmlExportOptions.acHtmlExportOptionsMultiplePages));
			// The multiple-pages layout writes one file per page, numbered after the base name, so
			// m.html gives m1.html and m2.html.
			Assert.Contains("One", File.ReadAllText(F("m1.html")));
			Assert.Contains("Two", File.ReadAllText(F("m2.html")));
			Assert.True(doc.ExportToHTML(F("l.html"), acHtmlExportOptions.acHtmlExportOptionsLayers));
			// The left offset of 72pt matches the x position 72 that Pdf.Make gives each line.
			Assert.Matches("position:absolute;left:72[.0-9]*pt;top:[.0-9]+pt\">Two<", File.ReadAllText(F("l.html")));
		}

		[Fact]
		public void ExportToJpegWritesAPicturePerPage()
		{
			doc.Open(Pdf.Make(F("a.pdf"), "One", "Two"), "");
			Assert.True(doc.ExportToJPEG(F("p.jpg"), acJpegExportOptions.acJpegExportOptionsLow));
			foreach (string page in new[] { "p1.jpg", "p2.jpg" })
			{
				byte[] jpeg = File.ReadAllBytes(F(page));
				// Finds the JPEG SOF0 marker FF C0 after the two start bytes. Its frame header
				// holds the height at offsets 5 to 6 and the width at 7 to 8, big-endian.
				int sof = Enumerable.Range(2, jpeg.Length - 9).First(i => jpeg[i] == 0xFF && jpeg[i + 1] == 0xC0);
				// 1650 by 1275 has exactly the ratio of the 792 by 612 point page that Pdf.Make
				// writes.
				Assert.Equal(1650, jpeg[sof + 5] << 8 | jpeg[sof + 6]);
				Assert.Equal(1275, jpeg[sof + 7] << 8 | jpeg[sof + 8]);
			}
		}

		[Fact]
		public void SetLicenseKeyRefuses()
		{
			Assert.False(doc.SetLicenseKey("Company", "CODE-1234"));
		}
	}
}
