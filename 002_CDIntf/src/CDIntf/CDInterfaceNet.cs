/*
 * Wraps a native printer-driver interface as a component. DriverInit or PDFDriverInit stores a
 * handle in hintf. Most printer calls then go through CDintfDll with that handle, and they return
 * false, 0 or null without calling when the handle is zero. Named driver settings are read and
 * written as strings or integers through the GetPrinterParam and SetPrinterParam pairs, and
 * several properties are thin views over single named settings or dedicated native getters and
 * setters. CaptureEvents creates a hidden EventMonitor window, passes its class name to the native
 * side and sets the BroadcastMessages option bit; the window then turns a registered window
 * message into the public events. Dispose stops capture before DriverEnd, because the capture
 * calls need the handle that DriverEnd clears.
 */
using System;
using System.Text;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using CDIntfNet;

namespace CDIntf
{
	/// <summary>
	/// The two parameterless delegates match events that WndProc raises without a job id or device
	/// context; the others receive the job id from the high bits of wParam and the device context
	/// from lParam.
	/// </summary>
	public delegate void eveStartDocPre();
	public delegate void eveStartDocPost(int nJobId, IntPtr hDC);
	public delegate void eveEndDocPre(int nJobId, IntPtr hDC);
	public delegate void eveEndDocPost(int nJobId, IntPtr hDC);
	public delegate void eveStartPage(int nJobId, IntPtr hDC);
	public delegate void eveEndPage(int nJobId, IntPtr hDC);
	public delegate void eveEnabledPre();

	/// <summary>
	/// Summary description for CDIntfControl.
	/// </summary>
	public class CDIntfControl : System.ComponentModel.Component
	{
		// Define private constants
		private const uint BroadcastMessages = 0x20;

		// Events
		public event eveEnabledPre EnabledPre;
		public event eveStartDocPre StartDocPre;
		public event eveStartDocPost StartDocPost;
		public event eveEndDocPre EndDocPre;
		public event eveEndDocPost EndDocPost;
		public event eveStartPage StartPage;
		public event eveEndPage EndPage;

		// Private declarations.
		private IntPtr hintf;
		/// <summary>
		/// Exists only while events are captured: created when CaptureEvents turns capture on, then
		/// destroyed and cleared when it turns capture off.
		/// </summary>
		private EventMonitor eventMonitor;
		/// <summary>
		/// Tracks whether capture is on, so repeated CaptureEvents calls with the same value change
		/// nothing; EventMonitor.WndProc also reads it and raises no event once it is false.
		/// </summary>
		private bool fCapture;

		// Constructors
		public CDIntfControl(System.ComponentModel.IContainer container)
		{
			// Registering with the container lets the container dispose this component, which runs
			// Dispose and so ends capture and releases the driver handle.
			container.Add(this);
			fCapture = false;
		}

		public CDIntfControl()
		{
			fCapture = false;
		}

		/*===============
		 * DriverInit()
		 *===============*/
		public bool DriverInit(String PrinterName)
		{
			// The previous value of hintf is replaced whether or not the native call succeeds, so
			// a zero result leaves the control with no handle and every handle-checked call
			// returns its empty value.
			hintf = CDintfDll.DriverInit(PrinterName);
			if (hintf != IntPtr.Zero)
				return (true);
			return false;
		}

		/*===============
		 * DriverEnd()
		 *===============*/
		public bool DriverEnd()
		{
			// Ending only a non-zero handle and then zeroing it makes a second call, such as the
			// one from Dispose, a no-op that still returns true.
			if (hintf != IntPtr.Zero)
			{
				CDintfDll.DriverEnd(hintf);
				hintf = IntPtr.Zero;
			}
			return true;
		}

		/*=================
		 * PDFDriverInit()
		 *=================*/
		public  bool PDFDriverInit(String PrinterName)
		{
			// Same contract as DriverInit, but through the native PDFDriverInit entry point,
			// storing into the same hintf field.
			hintf = CDintfDll.PDFDriverInit(PrinterName);
			if (hintf != IntPtr.Zero)
				return (true);
			return false;
		}
		
		/*================================
		 * FileNameOptions Property
		 ================================*/
		public int FileNameOptions
		{
			get
			{
				// Reads the integer setting named "Options"; with no driver handle this yields 0.
				return GetPrinterParamInt("Options");
			}
			set
			{
				SetPrinterParamInt("Options", value);
			}
		}


		/*================================
		 * DefaultDirectory Property
		 ================================*/
		public string DefaultDirectory
		{
			get
			{
				return GetPrinterParamString("File Location");
			}
			set
			{
				SetPrinterParamString("File Location", value);
			}
		}

		/*================================
		 * DefaultFileName Property
		 ================================*/
		public string DefaultFileName
		{
			get
			{
				return GetPrinterParamString("File Name");
			}
			set
			{
				SetPrinterParamString("File Name", value);
			}
		}


		/*===============
		 * SetParamStr()
		 *===============*/
		public bool SetPrinterParamString(string Name, string Value)
		{
			if (hintf != IntPtr.Zero)
			{
				// A non-zero native status counts as success; with no handle the native call is
				// skipped and false is returned.
				return (CDintfDll.SetPrinterParamStr(hintf, Name, Value) != 0);
			}
			return false;
		}

		/*===============
		 * GetParamStr()
		 *===============*/
		public string GetPrinterParamString(string Name)
		{
			if (hintf != IntPtr.Zero)
			{
				// The native call may write at most Str.Capacity characters into this
				// 512-character buffer; its status result is discarded, and null is returned only
				// when no driver handle is held.
				StringBuilder Str = new StringBuilder(512);
				CDintfDll.GetPrinterParamStr(hintf, Name, Str, Str.Capacity);
				return (Str.ToString());
			}
			return null;
		}
		
		/*===============
		 * SetParamInt()
		 *===============*/
		public bool SetPrinterParamInt(string Name, int Value)
		{
			if (hintf != IntPtr.Zero)
			{
				return (CDintfDll.SetPrinterParamInt(hintf, Name, Value) != 0);
			}
			return false;
		}

		/*===============
		 * GetParamInt()
		 *===============*/
		public int GetPrinterParamInt(String Name)
		{
			if (hintf != IntPtr.Zero)
			{
				// With no handle the getter returns 0, which cannot be told apart from a stored
				// value of 0.
				return CDintfDll.GetPrinterParamInt(hintf, Name);
			}
			return 0;
		}

		/*===================
		 * SetDefaultPrinter()
		 *===================*/
		public bool SetDefaultPrinter()
		{
			if (hintf != IntPtr.Zero)
			{
				return (CDintfDll.SetDefaultPrinter(hintf) != 0);
			}
			return false;
		}

		/*===================
		 * RestoreDefaultPrinter()
		 *===================*/
		public bool RestoreDefaultPrinter()
		{
			if (hintf != IntPtr.Zero)
			{
				return (CDintfDll.RestoreDefaultPrinter(hintf) != 0);
			}
			return false;
		}

		/*=================
		 * CaptureEvents()
		 *=================*/
		public bool CaptureEvents(bool bCapture)
		{
			// Returns true whenever a handle exists, even when bCapture already matches the
			// current state and nothing changes; it returns false only when no driver handle is
			// held.
			if (hintf != IntPtr.Zero)
			{
				// The options bitmask is read once and used by both branches, and it is cast to
				// uint so BroadcastMessages can be or-ed in and masked out. Example: options 0x05
				// becomes 0x25 when capture starts and 0x05 again when it stops.
				uint options = (uint) GetPrinterParamInt("options");
				if ((bCapture) && (!fCapture))
				{
					// The monitor window has to exist before its class name can be passed on, and
					// the option bit is set only after the native side has been given that
					// destination.
					eventMonitor = new EventMonitor(this);

					CDintfDll.SendMessagesTo(hintf, eventMonitor.ClassName);
					SetPrinterParamInt("options", (int) (options | BroadcastMessages));
					fCapture = true;
				}
				else if ((!bCapture) && (fCapture))
				{
					// Clearing the flag first makes WndProc ignore any driver message that still
					// arrives while the bit is removed and the window is torn down.
					fCapture = false;

					SetPrinterParamInt("options", (int) (options & ~BroadcastMessages));
					// An empty class name replaces the monitor's name on the native side before
					// the window is destroyed.
					CDintfDll.SendMessagesTo(hintf, "");
					eventMonitor.DestroyHandle();
					eventMonitor = null;
				}
				return (true);
			}
			return(false);
		}

		/*===================
		 * ImageOptions
		 *===================*/
		public int ImageOptions
		{
			// Like the other handle-backed properties below, the getter returns 0 and the setter
			// does nothing when no driver handle is held; setters report no native status.
			get
			{
				if (hintf != IntPtr.Zero)
				{
					return CDintfDll.GetImageOptions(hintf);
				}
				return 0;
			}
			set
			{
				if (hintf != IntPtr.Zero)
				{
					CDintfDll.SetImageOptions(hintf, value);
				}
			}
		}
		
		/*===================
		 * PrinterLanguage
		 *===================*/
		public int PrinterLanguage
		{
			get
			{
				if (hintf != IntPtr.Zero)
				{
					return CDintfDll.GetPrinterLanguage(hintf);
				}
				return 0;
			}
			set
			{
				if (hintf != IntPtr.Zero)
				{
					CDintfDll.SetPrinterLanguage(hintf, value);
				}
			}
		}
		
		/*===================
		 * GetLastErrorMsg()
		 *===================*/
		public string GetLastErrorMsg()
		{
			// Needs no driver handle; the message is read into a 1024-character buffer whose
			// capacity is passed as the limit.
			StringBuilder msg = new StringBuilder(1024);
			CDintfDll.GetLastErrorMsg(msg, msg.Capacity);
			return (msg.ToString());
		}

		/*===================
		 * SetBookmark()
		 *===================*/
		public int SetBookmark(System.IntPtr hDC, int Parent, string Title)
		{
			// Uses the device context passed in rather than the driver handle, so it does not
			// depend on DriverInit; the native result is returned as is.
			return(CDintfDll.SetBookmark(hDC, Parent, Title));
		}

		/*===================
		 * EnablePrinter()
		 *===================*/
		public bool EnablePrinter(string Company, string Code)
		{
			if (hintf != IntPtr.Zero)
			{
				// Unlike the other wrappers, only a positive native result counts as success; zero
				// and negative results give false.
				return (CDintfDll.EnablePrinter(hintf, Company, Code) > 0);
			}
			return (false);
		}





		// The following methods were added post RC16
		// ------------------------------------------
		
		/*===================
		 * SetSimPostscript()
		 *===================*/
		public void SetSimPostscript(bool SimPostscriptValue)
		{
			// Passes hintf without checking it, so the call reaches the native library even when
			// no driver handle is held.
			CDintfDll.SetSimPostscript(hintf, SimPostscriptValue);
		}

		/*==================
		 * SetDefaultConfig
		 *==================*/
		public bool SetDefaultConfig()
		{
			if (hintf != IntPtr.Zero)
			{
				return (CDintfDll.SetDefaultConfig(hintf) != 0);
			}
			return false;
		}
		
		/*=================
		 * VerticalMargin
		 *=================*/
		public int VerticalMargin
		{
			get
			{
				if (hintf != IntPtr.Zero)
				{
					return CDintfDll.GetVerticalMargin(hintf);
				}
				return 0;
			}
			set
			{
				if (hintf != IntPtr.Zero)
				{
					CDintfDll.SetVerticalMargin(hintf, value);
				}
			}
		}
	
		/*=================
		 * HorizontalMargin
		 *=================*/
		public int HorizontalMargin
		{
			get
			{
				if (hintf != IntPtr.Zero)
				{
					return CDintfDll.GetHorizontalMargin(hintf);
				}
				return 0;
			}
			set
			{
				if (hintf != IntPtr.Zero)
				{
					CDintfDll.SetHorizontalMargin(hintf, value);
				}
			}
		}
	
		/*=================
		 * BatchConvert()
		 *=================*/
		public int BatchConvert(string Filename)
		{
			if (hintf != IntPtr.Zero)
			{
				// Returns the native result unchanged, or 0 when no driver handle is held.
				return CDintfDll.BatchConvertEx(hintf, Filename);
			}
			return 0;
		}

		// v3.10
		public int SetWatermark(
                string szWatermark,		// Watermark string
				string szFont,			// Font name
				int fontSize,			// True Type font size in dots
				int Orientation,		// Orientation in Degrees
				int color,				// 0xBBGGRR
				int xPos,				// supplied in dots
				int yPos,				// supplied in dots
				bool bForeground		// If true watermark will be in foreground
                )
		{
			if (hintf != IntPtr.Zero)
			{
				return (CDintfDll.SetWatermark(hintf, szWatermark, szFont, fontSize, Orientation,
					color, xPos, yPos, bForeground));
			}
			return 0;
		}

		/*=================
		 * SetPaperSize
		 *=================*/
		public int SetPaperSize
		{
			get
			{
				if (hintf != IntPtr.Zero)
				{
					return CDintfDll.GetPaperSize(hintf);
				}
				return 0;
			}
			set
			{
				if (hintf != IntPtr.Zero)
				{
					CDintfDll.SetPaperSize(hintf, value);
				}
			}
		}
		
		/*=================
		 * SetOrientation
		 *=================*/
		public int SetOrientation
		{
			get
			{
				if (hintf != IntPtr.Zero)
				{
					return CDintfDll.GetOrientation(hintf);
				}
				return 0;
			}
			set
			{
				if (hintf != IntPtr.Zero)
				{
					CDintfDll.SetOrientation(hintf, value);
				}
			}
		}
		
		/*=================
		 * JPEGCompression
		 *=================*/
		public int JPEGCompression
		{
			get
			{ 
				if (hintf != IntPtr.Zero)
				{
					return CDintfDll.GetJPEGCompression(hintf);
				}
				return 0;
			}
			set
			{
				if (hintf != IntPtr.Zero)
				{
					CDintfDll.SetJPEGCompression(hintf, value);
				}
			}
		}

		/*=================
		 * JPegLevel
		 *=================*/
		public int JPegLevel
		{
			get
			{ 
				if (hintf != IntPtr.Zero)
				{
					return CDintfDll.GetJPegLevel(hintf);
				}
				return 0;
			}
			set
			{
				if (hintf != IntPtr.Zero)
				{
					CDintfDll.SetJPegLevel(hintf, value);
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Capture is stopped before DriverEnd because CaptureEvents does nothing once
				// hintf is zero, which would leave the monitor window alive.
				if (fCapture)
				{
					CaptureEvents(false);
				}
				DriverEnd();
			}
				
			base.Dispose(disposing);
		}


		/// <summary>
		/// A hidden native window that receives the driver's broadcast message and turns it into
		/// CDIntfControl events; as a nested class it can raise the outer control's events and read
		/// its private fCapture flag.
		/// </summary>
		internal class EventMonitor : NativeWindow
		{
			[DllImport("user32.dll")]
			static extern uint RegisterWindowMessage(string Message);
			[DllImport("user32.dll")]
			static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

			/// <summary>
			/// These are compared with the low 16 bits of wParam in WndProc; any other value falls
			/// to the default case and is ignored.
			/// </summary>
			private const int DOCUMENTEVENT_STARTDOCPRE = 5;
			private const int DOCUMENTEVENT_STARTDOCPOST = 13;
			private const int DOCUMENTEVENT_STARTPAGE = 6;
			private const int DOCUMENTEVENT_ENDPAGE = 7;
			private const int DOCUMENTEVENT_ENDDOCPRE = 8;
			private const int DOCUMENTEVENT_ENDDOCPOST = 12;
			private const int DOCUMENTEVENT_ENABLEDPRE = 15;

			private CDIntfControl intfCtrl;
			private uint nEvent;

			public string ClassName;

			public EventMonitor(CDIntfControl CDintfCtrl)
			{
				intfCtrl = CDintfCtrl;

				// RegisterWindowMessage returns the same message id for the same string within the
				// session, so this window and the sender agree on nEvent without a fixed constant.
				nEvent = RegisterWindowMessage("PDF Driver Event");

				// CreateParams with only a caption set carries no visible style, so the window
				// stays hidden while still owning a handle and a window class.
				CreateHandle(new CreateParams { Caption = "" });

				StringBuilder Str = new StringBuilder(256);
				// The class name Windows Forms generated for this window is read back into a
				// 256-character buffer and kept in ClassName, which CaptureEvents passes to the
				// native side.
				GetClassName(this.Handle, Str, Str.Capacity);
				ClassName = Str.ToString();
			}

			// Mono's X11 driver destroys only the windows of controls: there the handle is let go instead.
			public override void DestroyHandle()
			{
				try
				{
					base.DestroyHandle();
				}
				catch (InvalidCastException)
				{
					ReleaseHandle();
				}
			}

			protected override void WndProc(ref System.Windows.Forms.Message aMessage)
			{
				// Default handling runs first for every message; the dispatch below only adds
				// event raising on top of it.
				base.WndProc(ref aMessage);

				if (aMessage.Msg == nEvent)
				{
					// Messages that arrive after capture has been switched off are dropped here.
					if (intfCtrl.fCapture)
					{
						// wParam packs two values: the low 16 bits are the event id and the bits
						// above them are the job id. Example: wParam 0x00030006 gives EventID 6
						// (DOCUMENTEVENT_STARTPAGE) and nJobId 3.
						UInt16 EventID = (UInt16) (aMessage.WParam.ToInt32() & 0xFFFF);
						int nJobId = aMessage.WParam.ToInt32() >> 16;
						IntPtr DevCtx = aMessage.LParam;

						switch (EventID)
						{
							case DOCUMENTEVENT_STARTDOCPRE:
								// Each case raises its event only when a handler is attached,
								// since invoking an event with no handlers would throw a
								// NullReferenceException.
								if (intfCtrl.StartDocPre != null)
								{
									intfCtrl.StartDocPre();
								}
								break;
							case DOCUMENTEVENT_STARTDOCPOST:
								if (intfCtrl.StartDocPost != null)
								{
									intfCtrl.StartDocPost(nJobId, DevCtx);
								}
								break;
							case DOCUMENTEVENT_STARTPAGE:
								if (intfCtrl.StartPage != null)
								{
									intfCtrl.StartPage(nJobId, DevCtx);
								}
								break;
							case DOCUMENTEVENT_ENDPAGE:
								if (intfCtrl.EndPage != null)
								{
									intfCtrl.EndPage(nJobId, DevCtx);
								}
								break;
							case DOCUMENTEVENT_ENDDOCPRE:
								if (intfCtrl.EndDocPre != null)
								{
									intfCtrl.EndDocPre(nJobId, DevCtx);
								}
								break;
							case DOCUMENTEVENT_ENDDOCPOST:
								if (intfCtrl.EndDocPost != null)
								{
									intfCtrl.EndDocPost(nJobId, DevCtx);
								}
								break;
							case DOCUMENTEVENT_ENABLEDPRE:
								if (intfCtrl.EnabledPre != null)
								{
									intfCtrl.EnabledPre();
								}
								break;
							default:
								break;
						}
					}
				}

			}
		}



	}
}
