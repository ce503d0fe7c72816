/*
 * Declares the P/Invoke entry points of the native library used by CDIntfControl and
 * PDFDocumentControl. The class holds no state; each method is a static extern bound by name
 * through EntryPoint. With no CharSet given, C# DllImport marshals string parameters and
 * StringBuilder buffers as ANSI, and bool parameters and results as 4-byte Win32 BOOL values.
 * Printer functions take the handle returned by DriverInit or PDFDriverInit, and document
 * functions take the handle filled in by DocOpen. Most return an int status that the wrappers
 * interpret: non-zero means success on the printer side, and negative means failure on the
 * document side.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace CDIntfNet
{
	/// <summary>
	/// Summary description for CDintfDll.
	/// </summary>
	public class CDintfDll
	{
		/// <summary>
		/// The wrappers treat a zero result as failure; a non-zero handle is then passed back as
		/// hIntf or hPrinter to the other printer functions until DriverEnd.
		/// </summary>
		[DllImport("cdintf400.dll", EntryPoint = "DriverInit")]
		public static extern IntPtr DriverInit(string szPrinter);
		[DllImport("cdintf400.dll", EntryPoint = "DriverEnd")]
		public static extern void DriverEnd(IntPtr hIntf);

		[DllImport("cdintf400.dll", EntryPoint = "PDFDriverInit")]
		public static extern IntPtr PDFDriverInit(string szPrinter);
		[DllImport("cdintf400.dll", EntryPoint = "PDFDriverEnd")]
		public static extern void PDFDriverEnd(IntPtr hIntf);

		[DllImport("cdintf400.dll", EntryPoint = "SetPrinterParamStr")]
		public static extern int SetPrinterParamStr(IntPtr hPrinter, string szParam, string szValue);
		/// <summary>
		/// [Out] on the StringBuilder lets the native code fill the caller's buffer; nLen must be
		/// the buffer's capacity in characters, which the wrapper passes as Capacity.
		/// </summary>
		[DllImport("cdintf400.dll", EntryPoint = "GetPrinterParamStr")]
		public static extern int GetPrinterParamStr(IntPtr hPrinter, string szParam, [Out()] StringBuilder szValue, int nLen);

		[DllImport("cdintf400.dll", EntryPoint = "SetPrinterParamInt")]
		public static extern int SetPrinterParamInt(IntPtr hPrinter, string szParam, int nValue);
		[DllImport("cdintf400.dll", EntryPoint = "GetPrinterParamInt")]
		public static extern int GetPrinterParamInt(IntPtr hPrinter, string szParam);
		   
		[DllImport("cdintf400.dll", EntryPoint = "SetDefaultPrinter")]
		public static extern int SetDefaultPrinter(IntPtr hPrinter);

		[DllImport("cdintf400.dll", EntryPoint = "GetImageOptions")]
		public static extern int GetImageOptions(IntPtr hPrinter);
		[DllImport("cdintf400.dll", EntryPoint = "SetImageOptions")]
		public static extern void SetImageOptions(IntPtr hPrinter, int nValue);

		[DllImport("cdintf400.dll", EntryPoint = "GetPrinterLanguage")]
		public static extern int GetPrinterLanguage(IntPtr hPrinter);
		[DllImport("cdintf400.dll", EntryPoint = "SetPrinterLanguage")]
		public static extern void SetPrinterLanguage(IntPtr hPrinter, int nValue);

		[DllImport("cdintf400.dll", EntryPoint = "RestoreDefaultPrinter")]
		public static extern int RestoreDefaultPrinter(IntPtr hPrinter);

		[DllImport("cdintf400.dll", EntryPoint = "CaptureEvents")]
		public static extern int CaptureEvents(IntPtr hPrinter, bool bCapture);

		/// <summary>
		/// Receives a window class name as a string; the control passes the EventMonitor's class
		/// name to start delivery and an empty string to stop it.
		/// </summary>
		[DllImport("cdintf400.dll", EntryPoint = "SendMessagesTo")]
		public static extern int SendMessagesTo(IntPtr hPrinter, string szWndClass);

		/// <summary>
		/// Takes no handle; the wrapper supplies a 1024-character buffer together with its
		/// capacity.
		/// </summary>
		[DllImport("cdintf400.dll", EntryPoint = "GetLastErrorMsg")]
		public static extern void GetLastErrorMsg(StringBuilder Msg, int MaxMsg);
		
		/// <summary>
		/// Works on a device context, not on the driver handle.
		/// </summary>
		[DllImport("cdintf400.dll", EntryPoint = "SetBookmark")]
		public static extern int SetBookmark(IntPtr hDC, int Parent, string Title);
									     
		[DllImport("cdintf400.dll", EntryPoint = "EnablePrinter")]
		public static extern int EnablePrinter(IntPtr hPrinter, string Company, string Code);
				  
		/// <summary>
		/// ref lets the native side write the new document handle back into the caller's IntPtr;
		/// the wrappers treat a negative result as failure.
		/// </summary>
		[DllImport("cdintf400.dll", EntryPoint = "DocOpen")]
		public static extern int DocOpen(ref IntPtr phDoc, string Filename, string password);
		[DllImport("cdintf400.dll", EntryPoint = "DocClose")]
		public static extern int DocClose(IntPtr hDoc);
		[DllImport("cdintf400.dll", EntryPoint = "DocAppend")]
		public static extern int DocAppend(IntPtr hDoc, IntPtr hDocSrc);
		/// <summary>
		/// Repeat and Above come from bits 0 and 1 of the Options argument of
		/// PDFDocumentControl.Merge.
		/// </summary>
		[DllImport("cdintf400.dll", EntryPoint = "DocMerge")]
		public static extern int DocMerge(IntPtr hDoc, IntPtr hDocSrc, bool Repeat, bool Above);
		[DllImport("cdintf400.dll", EntryPoint = "DocEncrypt")]
		public static extern int DocEncrypt(IntPtr hDoc, string OwnerPassword, string UserPassword, int Permissions);
		[DllImport("cdintf400.dll", EntryPoint = "DocEncrypt128")]
		public static extern int DocEncrypt128(IntPtr hDoc, string OwnerPassword, string UserPassword, int Permissions);
		[DllImport("cdintf400.dll", EntryPoint = "DocLinearize")]
		public static extern int DocLinearize(IntPtr hDoc);
		[DllImport("cdintf400.dll", EntryPoint = "DocSave")]
		public static extern int DocSave(IntPtr hDoc, string Filename);
		[DllImport("cdintf400.dll", EntryPoint = "DocOptimize")]
		public static extern int DocOptimize(IntPtr hDoc, int Level);
		[DllImport("cdintf400.dll", EntryPoint = "DocConvertToHTML")]
		public static extern int DocConvertToHTML(IntPtr hDoc, string FileName, uint Options);
		[DllImport("cdintf400.dll", EntryPoint = "DocConvertToRTF")]
		public static extern int DocConvertToRTF(IntPtr hDoc, string FileName, uint Options, bool UseTab);
		/// <summary>
		/// Resolution and Level are unpacked by ExportToJPEG from the high and low 16 bits of an
		/// acJpegExportOptions value.
		/// </summary>
		[DllImport("cdintf400.dll", EntryPoint = "DocConvertToJPEG")]
		public static extern int DocConvertToJPEG(IntPtr hDoc, string FileName, uint Resolution, uint Level);
		[DllImport("cdintf400.dll", EntryPoint = "DocConvertToEXCEL")]
		public static extern int DocConvertToEXCEL(IntPtr hDoc, string FileName, uint Options);
		[DllImport("cdintf400.dll", EntryPoint = "DocPrint")]
		public static extern int DocPrint(IntPtr hDoc, string PrinterName, int lStartPage, int lEndPage, int lCopies);
							   

		/// <summary>
		/// Returns bool rather than an int status, marshaled from a 4-byte BOOL, and needs no
		/// handle.
		/// </summary>
		[DllImport("cdintf400.dll", EntryPoint = "SetLicenseKey")]
		public static extern bool SetLicenseKey(string Company, string Code);


		// Added post RC16
		[DllImport("cdintf400.dll", EntryPoint = "SetSimPostscript")]
		public static extern void SetSimPostscript(IntPtr hPrinter, bool SimPostscriptValue);

		[DllImport("cdintf400.dll", EntryPoint = "SetDefaultConfig")]
		public static extern int SetDefaultConfig(IntPtr hPrinter);

		[DllImport("cdintf400.dll", EntryPoint = "SetHorizontalMargin")]
		public static extern int SetHorizontalMargin(IntPtr hPrinter, int Margin);

		[DllImport("cdintf400.dll", EntryPoint = "SetVerticalMargin")]
		public static extern int SetVerticalMargin(IntPtr hPrinter, int Margin);

		[DllImport("cdintf400.dll", EntryPoint = "GetHorizontalMargin")]
		public static extern int GetHorizontalMargin(IntPtr hPrinter);

		[DllImport("cdintf400.dll", EntryPoint = "GetVerticalMargin")]
		public static extern int GetVerticalMargin(IntPtr hPrinter);

		/// <summary>
		/// Returns an int that BatchConvert hands back to its caller unchanged.
		/// </summary>
		[DllImport("cdintf400.dll", EntryPoint = "BatchConvertEx")]
		public static extern int BatchConvertEx(IntPtr hPrinter, string FileName);
				 
		// Add for v3.10
		[DllImport("cdintf400.dll", EntryPoint = "SetWatermark")]
		public static extern int SetWatermark(IntPtr hPrinter, string szWatermark,
				string szFont, int fontSize, int Orientation, int color,
				int xPos, int yPos, bool bForeground);

		/// <summary>
		/// This pair and the orientation pair back the SetPaperSize and SetOrientation properties
		/// of CDIntfControl, whose setters discard the int result.
		/// </summary>
		[DllImport("cdintf400.dll", EntryPoint = "SetPaperSize")]
		public static extern int SetPaperSize(IntPtr hPrinter, int nPaperSize);
		
		[DllImport("cdintf400.dll", EntryPoint = "GetPaperSize")]
		public static extern int GetPaperSize(IntPtr hPrinter);

		[DllImport("cdintf400.dll", EntryPoint = "SetOrientation")]
		public static extern int SetOrientation(IntPtr hPrinter, int nOrientation);
		
		[DllImport("cdintf400.dll", EntryPoint = "GetOrientation")]
		public static extern int GetOrientation(IntPtr hPrinter);

		/// <summary>
		/// The JPEG compression and level settings are read and written per driver handle; the
		/// property wrappers return 0 and skip the call when no handle is held.
		/// </summary>
		[DllImport("cdintf400.dll", EntryPoint = "GetJPEGCompression")]
		public static extern int GetJPEGCompression(IntPtr hPrinter);
		[DllImport("cdintf400.dll", EntryPoint = "SetJPEGCompression")]
		public static extern int SetJPEGCompression(IntPtr hPrinter, int bCompression);

		[DllImport("cdintf400.dll", EntryPoint = "GetJPegLevel")]
		public static extern int GetJPegLevel(IntPtr hPrinter);
		[DllImport("cdintf400.dll", EntryPoint = "SetJPegLevel")]
		public static extern int SetJPegLevel(IntPtr hPrinter, int nLevel);
	}
}
