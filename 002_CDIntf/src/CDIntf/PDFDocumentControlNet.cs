/*
 * Wraps one open PDF document handle, hDoc, as a component. Open fills the handle through the
 * native DocOpen, later calls pass it to CDintfDll, and Close releases it and sets it to zero.
 * Most document calls map a negative native status to false and any other value to true. Append
 * and Merge open a second file only for the length of the call and close it again on both success
 * and failure. The export enums carry values passed straight to the native converters, and the
 * JPEG one packs resolution and quality level into a single integer.
 */
using System;
                         
using System.ComponentModel;
using CDIntfNet;

namespace CDIntf
{
	/// <summary>
	/// The HTML values start at 1, while the other export enums begin at 0; each value is cast to
	/// uint and passed unchanged.
	/// </summary>
	public enum acHtmlExportOptions
	{
		acHtmlExportOptionsLayers = 1,			// Layers
		acHtmlExportOptionsSinglePage = 2,		// Single Page
		acHtmlExportOptionsMultiplePages = 3		// Multiple Pages
	}

	public enum acRtfExportOptions
	{
		acRtfExportOptionsAdvancedRTF,			// Advanced RTF
		acRtfExportOptionsFullRTF,				// Full RTF
		acRtfExportOptionsRTFText,				// RTF Text
		acRtfExportOptionsText					// Text
	}

	public enum acJpegExportOptions
	{
		acJpegExportOptionsDefault,
		/// <summary>
		/// Each member packs the resolution in the upper 16 bits and the level in the lower 16; Low
		/// is 150 and 3, and High is 600 and 9. Default is 0, and ExportToJPEG replaces it with
		/// Medium.
		/// </summary>
		acJpegExportOptionsLow		= (150 << 16) | 3,
		acJpegExportOptionsMedium	= (300 << 16) | 7,
		acJpegExportOptionsHigh	= (600 << 16) | 9
	}
   
	public enum acExcelExportOptions
	{
		acExcelExportOptionsSingleSheet,
		acExcelExportOptionsMultipleSheets
	}
	
	public class PDFDocumentControl : System.ComponentModel.Component
	{
		// Private declarations
		private IntPtr hDoc;

		// Constructors
		public PDFDocumentControl(System.ComponentModel.IContainer container)
		{
			
			container.Add(this);
			hDoc = IntPtr.Zero;
		}
		public PDFDocumentControl()
		{
			hDoc = IntPtr.Zero;
		}

		/*===============
		 * Open()
		 *===============*/
		public bool Open(string Filename, string Password)
		{	
			// A control holds one document at a time, so any open document is closed before
			// DocOpen overwrites the handle.
			if (hDoc != IntPtr.Zero)
				Close();
			if (CDintfDll.DocOpen(ref hDoc, Filename, Password) < 0)
			{
				return (false);
			}
			return (true);
		}

		/*===============
		 * Close()
		 *===============*/
		public bool Close()
		{
			// On a failed close the handle is kept, so hDoc stays non-zero.
			if (CDintfDll.DocClose(hDoc) < 0)
			{
				return (false);
			}
			hDoc = IntPtr.Zero;
			return (true);
		}
		
		/*===============
		 * Save()
		 *===============*/
		public bool Save(string Filename)
		{
			if (CDintfDll.DocSave(hDoc, Filename) < 0)
			{
				return(false);
			}
			return(true);
		}

		/*===============
		 * Append()
		 *===============*/
		public bool Append(string Filename, string Password)
		{
			IntPtr hSrc = IntPtr.Zero;

			// The source file gets its own temporary handle; if it cannot be opened there is
			// nothing to close.
			if (CDintfDll.DocOpen(ref hSrc, Filename, Password) < 0)
			{
				return (false);
			}
			if (CDintfDll.DocAppend(hDoc, hSrc) < 0)
			{
				// The temporary source handle is closed on the failure path and on the success
				// path alike, so it does not outlive the call.
				CDintfDll.DocClose(hSrc);
				return (false);
			}
			CDintfDll.DocClose(hSrc);
			return(true);
		}

		/*===============
		 * Merge()
		 *===============*/
		public bool Merge(string Filename, string Password, int Options)
		{
			IntPtr hSrc = IntPtr.Zero;

			if (CDintfDll.DocOpen(ref hSrc, Filename, Password) < 0)
			{
				return (false);
			}
			// Options bit 0 becomes the Repeat flag and bit 1 the Above flag. Example: Options 2
			// gives Repeat false and Above true, and 3 sets both.
			if (CDintfDll.DocMerge(hDoc, hSrc, ((Options & 0x1) == 0x1), ((Options & 0x2) == 0x2)) < 0)
			{
				CDintfDll.DocClose(hSrc);
				return (false);
			}
			CDintfDll.DocClose(hSrc);
			return(true);
		}
        
		/*==================
		 * Encrypt()
		 *==================*/
		public bool Encrypt(string OwnerPassword, string UserPassword, int Permissions)
		{
			if (CDintfDll.DocEncrypt(hDoc, OwnerPassword, UserPassword, Permissions) < 0)
			{
				return(false);
			}
			return(true);
		}
	
		/*==================
		 * Encrypt128()
		 *==================*/
		public bool Encrypt128(string OwnerPassword, string UserPassword, int Permissions)
		{
			if (CDintfDll.DocEncrypt128(hDoc, OwnerPassword, UserPassword, Permissions) < 0)
			{
				return(false);
			}
			return(true);
		}
	
		/*==================
		 * Linearize()
		 *==================*/
		public bool Linearize()
		{
			if (CDintfDll.DocLinearize(hDoc) < 0)
			{
				return(false);
			}
			return(true);
		}
	
		/*==================
		 * Optimize()
		 *==================*/
		public void Optimize(int Level)
		{
			// The native status is discarded, so a failed optimisation is not reported to the
			// caller.
			CDintfDll.DocOptimize(hDoc, Level);
		}
		
		/*===================
		 * SetLicenseKey()
		 *===================*/
		public bool SetLicenseKey(string Company, string Code)
		{
			// Does not use hDoc, so it can be called before Open.
			return (CDintfDll.SetLicenseKey(Company, Code));
		}
		
		/*===================
		 * Print()
		 *===================*/
		public bool Print(string PrinterName, int StartPage, int EndPage, int Copies)
		{
			if (CDintfDll.DocPrint(hDoc, PrinterName, StartPage, EndPage, Copies) < 0)
			{
				return (false);
			}
			return (true);
		}
		
		/*=====================
		 * ExportToRTF()
		 *=====================*/
		public bool ExportToRTF(string FileName, acRtfExportOptions RtfOptions, bool UseTabs)
		{
			if (CDintfDll.DocConvertToRTF(hDoc, FileName, (uint)RtfOptions, UseTabs) < 0)
			{
				return (false);
			}
			return(true);
		}
		
		/*======================
		 * ExportToHTML()
		 *======================*/
		public bool ExportToHTML(string FileName, acHtmlExportOptions HtmlOptions)
		{
			if (CDintfDll.DocConvertToHTML(hDoc, FileName, (uint) HtmlOptions) < 0)
			{
				return (false);
			}
			return(true);
		}
		
		/*=====================
		 * ExportToJPEG()
		 *=====================*/
		 public bool ExportToJPEG(string FileName, acJpegExportOptions JpegOptions)
		{
			uint nOptions;
			// Just in case not set
			if (JpegOptions == acJpegExportOptions.acJpegExportOptionsDefault)
			{
				JpegOptions = acJpegExportOptions.acJpegExportOptionsMedium;
			}
			// Example: Medium is (300 << 16) | 7, so Level becomes 7 and Resolution becomes 300,
			// passed as separate arguments.
			nOptions = (uint) JpegOptions;
			uint Level = (nOptions & 0xFFFF);
			uint Resolution = nOptions >> 16;
			if (CDintfDll.DocConvertToJPEG(hDoc, FileName, Resolution, Level) < 0)
			{
				return (false);
			}
			return (true);
		}
		
		/*=======================
		 * ExportToEXCEL()
		 *=======================*/
		public bool ExportToEXCEL(string FileName, acExcelExportOptions ExcelOptions)
		{
			if (CDintfDll.DocConvertToEXCEL(hDoc, FileName, (uint) ExcelOptions) < 0)
			{
				return (false);
			}
			return (true);
		}
  }
}
