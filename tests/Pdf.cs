using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using CDIntf;

namespace CDIntf.Tests
{
	// Test helpers: small PDFs made here, and what a saved or exported file holds.
	static class Pdf
	{
		public static readonly Encoding Latin1 = Encoding.GetEncoding("ISO-8859-1");

		// Writes a PDF with a page for each text; a text's lines go down the page.
		public static string Make(string file, params string[] pages)
		{
			// Objects 1 to 3 are catalog, pages and font; page i is object 4 + 2i and its content
			// 5 + 2i. Two pages give kids 4 and 6, contents 5 and 7.
			var objects = new[] { "<< /Type /Catalog /Pages 2 0 R >>",
				"<< /Type /Pages /Count " + pages.Length + " /Kids [" + string.Concat(pages.Select((p, i) => " " + (4 + 2 * i) + " 0 R")) + " ] >>",
				"<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>" }.ToList();
			for (int i = 0; i < pages.Length; i++)
			{
				// Line k is drawn at y 700 - 30k: 700, 670, 640.
				string content = string.Concat(pages[i].Split('\n').Select((line, k) => "BT /F1 20 Tf 72 " + (700 - 30 * k) + " Td (" + line + ") Tj ET\n"));
				objects.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Resources << /Font << /F1 3 0 R >> >> /Contents " + (5 + 2 * i) + " 0 R >>");
				// Latin1 writes one byte per character, so string lengths serve as byte lengths
				// and offsets.
				objects.Add("<< /Length " + content.Length + " >>\nstream\n" + content + "endstream");
			}
			var pdf = new StringBuilder("%PDF-1.4\n");
			var xref = new StringBuilder("xref\n0 " + (objects.Count + 1) + "\n0000000000 65535 f \n");
			for (int i = 0; i < objects.Count; i++)
			{
				// The offset is taken before the object is written. Each entry is exactly 20
				// bytes, as the xref format requires.
				xref.AppendFormat("{0:D10} 00000 n \n", pdf.Length);
				pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
			}
			// The xref table follows the last object directly, so its offset is pdf.Length.
			File.WriteAllText(file, pdf.ToString() + xref + "trailer\n<< /Size " + (objects.Count + 1) + " /Root 1 0 R >>\nstartxref\n" + pdf.Length + "\n%%EOF\n", Latin1);
			return file;
		}

		// The text of a PDF file, pages parted by form feeds, read through PDFDocumentControl.
		public static string Text(string file, string password = "")
		{
			var doc = new PDFDocumentControl();
			string text = file + ".txt";
			if (!doc.Open(file, password) || !doc.ExportToRTF(text, acRtfExportOptions.acRtfExportOptionsText, false)) return null;
			doc.Close();
			return File.ReadAllText(text);
		}

		// The raw file, with its Flate streams decoded in place.
		public static string Decoded(string file)
		{
			byte[] raw = File.ReadAllBytes(file);
			// Singleline lets a stream span lines; the lazy match stops at the first endstream.
			return Regex.Replace(Latin1.GetString(raw), "stream\r?\n(.*?)endstream", m =>
			{
				try
				{
					// Skips the 2-byte zlib header, since DeflateStream reads raw deflate; Latin1
					// keeps string and byte positions equal. Streams that do not decode are kept
					// as they are.
					var z = new DeflateStream(new MemoryStream(raw, m.Groups[1].Index + 2, m.Groups[1].Length - 2), CompressionMode.Decompress);
					var o = new MemoryStream();
					z.CopyTo(o);
					return Latin1.GetString(o.ToArray());
				}
				catch (Exception) { return m.Value; }
			}, RegexOptions.Singleline);
		}
	}
}
