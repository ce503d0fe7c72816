// Stand-in for cdintf400.dll, the maker's native PDF library and virtual PDF printer driver, which no
// registry serves; built as libcdintf400.so, which Mono loads for DllImport("cdintf400.dll").
// Only the entry points that CDIntfNet.CDintfDll declares and the C# calls. Documents are read, changed
// and written with qpdf; their text and pages are read with poppler-cpp; JPEGs are written by libturbojpeg.
// The Windows printer driver (a device) is not rebuilt: a plain printer of this process writes what is
// printed to it as a PDF file, and posts the driver's events to a Mono window through the X server.
// SetLicenseKey and EnablePrinter always refuse: this stand-in holds no key.
#define POINTERHOLDER_TRANSITION 4
#include <qpdf/QPDF.hh>
#include <qpdf/QPDFWriter.hh>
#include <qpdf/QPDFPageObjectHelper.hh>
#include <qpdf/Buffer.hh>
#include <poppler-document.h>
#include <poppler-page.h>
#include <poppler-page-renderer.h>
#include <turbojpeg.h>
#include <X11/Xlib.h>
#include <cmath>
#include <cstring>
#include <fstream>
#include <map>
#include <memory>
#include <stdexcept>

using std::string;
typedef QPDFObjectHandle OH;
typedef std::runtime_error Error;

static string lastError;
static intptr_t nextHandle = 1;

static int fail(const string& msg)
{
	lastError = msg;
	return -1;
}

template <class F> static int guard(F f)
{
	try { return f(); }
	catch (std::exception& e) { return fail(e.what()); }
}

static std::shared_ptr<QPDF> load(const char* file, const char* password)
{
	auto q = std::make_shared<QPDF>();
	q->setSuppressWarnings(true);
	q->setImmediateCopyFrom(true);
	q->processFile(file, password ? password : "");
	return q;
}

static void save(const string& file, const string& data)
{
	std::ofstream out(file, std::ios::binary);
	if (!(out << data)) throw Error("cannot write " + file);
}

static string bytes(const std::shared_ptr<Buffer>& b)
{
	return string((const char*) b->getBuffer(), b->getSize());
}

// "out.html", 2 -> "out2.html"
static string numbered(const string& file, int n)
{
	size_t dot = file.rfind('.'), slash = file.rfind('/');
	if (dot == string::npos || (slash != string::npos && dot < slash)) dot = file.size();
	return file.substr(0, dot) + std::to_string(n) + file.substr(dot);
}

static string escape(const string& s, const char* special, string (*as)(char))
{
	string r;
	for (char c : s) r += strchr(special, c) ? as(c) : string(1, c);
	return r;
}

static string xml(const string& s)
{
	return escape(s, "&<>\"", [](char c) -> string { return c == '&' ? "&amp;" : c == '<' ? "&lt;" : c == '>' ? "&gt;" : "&quot;"; });
}

// The page's own resource dictionary, made to hold a dictionary of the given kind (/Font, /XObject).
static OH resources(QPDFPageObjectHelper page, const char* kind)
{
	OH res = page.getAttribute("/Resources", true);
	if (!res.isDictionary()) page.getObjectHandle().replaceKey("/Resources", res = OH::newDictionary());
	if (!res.getKey(kind).isDictionary()) res.replaceKey(kind, OH::newDictionary());
	return res;
}

// Draws content over (above) or under a page's own content.
static void layer(QPDF& q, QPDFPageObjectHelper page, const string& content, bool above)
{
	page.addPageContents(OH::newStream(&q, "q\n"), true);
	page.addPageContents(OH::newStream(&q, "\nQ\n"), false);
	page.addPageContents(OH::newStream(&q, content), !above);
}

/*===================== Documents =====================*/

struct Doc
{
	std::shared_ptr<QPDF> pdf;
	int bits = 0, permissions = 0, level = 0;
	string owner, user;
	bool linear = false;
};
static std::map<intptr_t, Doc>& docs = *new std::map<intptr_t, Doc>;	// left open at exit: qpdf's own statics may be gone by then

static Doc& doc(void* h)
{
	auto it = docs.find((intptr_t) h);
	if (it == docs.end()) throw Error("no open document for this handle");
	return it->second;
}

// The document's text and pages through poppler, from the document as it stands.
struct Pages
{
	std::shared_ptr<Buffer> buffer;	// poppler reads it in place
	std::unique_ptr<poppler::document> pdf;

	Pages(Doc& d)
	{
		QPDFWriter w(*d.pdf);
		w.setOutputMemory();
		w.setPreserveEncryption(false);
		w.write();
		buffer = w.getBufferSharedPointer();
		pdf.reset(poppler::document::load_from_raw_data((const char*) buffer->getBuffer(), (int) buffer->getSize()));
		if (!pdf) throw Error("cannot read the document's pages");
	}
	int count() { return pdf->pages(); }
	std::unique_ptr<poppler::page> page(int i) { return std::unique_ptr<poppler::page>(pdf->create_page(i)); }
	static string utf8(const poppler::ustring& u) { auto b = u.to_utf8(); return string(b.begin(), b.end()); }
	std::vector<string> lines(int i)
	{
		std::vector<string> r;
		string text = utf8(page(i)->text(poppler::rectf(), poppler::page::physical_layout)), line;
		for (char c : text + "\n")
		{
			if (c != '\n') { if (c != '\r' && c != '\f') line += c; continue; }
			line.erase(line.find_last_not_of(' ') + 1);
			if (!line.empty()) r.push_back(line);
			line.clear();
		}
		return r;
	}
};

extern "C" int DocOpen(void** ph, const char* file, const char* password)
{
	return guard([&] {
		Doc d;
		d.pdf = load(file, password);
		docs[nextHandle] = d;
		*ph = (void*) nextHandle++;
		return 0;
	});
}

extern "C" int DocClose(void* h)
{
	return guard([&] { doc(h); docs.erase((intptr_t) h); return 0; });
}

extern "C" int DocSave(void* h, const char* file)
{
	return guard([&] {
		Doc& d = doc(h);
		QPDFWriter w(*d.pdf, file);
		int p = d.permissions;
		if (d.bits == 40)
			w.setR2EncryptionParametersInsecure(d.user.c_str(), d.owner.c_str(), p & 4, p & 8, p & 16, p & 32);
		else if (d.bits == 128)
			w.setR3EncryptionParametersInsecure(d.user.c_str(), d.owner.c_str(), true, p & 16, p & 8, p & 32, p & 32, p & 8,
				(p & 4) ? qpdf_r3p_full : qpdf_r3p_none);
		w.setLinearization(d.linear);
		if (d.level > 0) w.setObjectStreamMode(qpdf_o_generate);
		w.write();
		return 0;
	});
}

extern "C" int DocAppend(void* h, void* hSrc)
{
	return guard([&] {
		QPDF& dst = *doc(h).pdf;
		std::vector<OH> pages = doc(hSrc).pdf->getAllPages();
		for (OH& page : pages) dst.addPage(page, false);
		return 0;
	});
}

extern "C" int DocMerge(void* h, void* hSrc, int repeat, int above)
{
	return guard([&] {
		QPDF& dst = *doc(h).pdf;
		std::vector<OH> src = doc(hSrc).pdf->getAllPages(), forms(src.size()), pages = dst.getAllPages();
		for (size_t i = 0; i < pages.size(); i++)
		{
			size_t s = repeat ? i % src.size() : i;
			if (s >= src.size()) break;
			if (!forms[s].isInitialized()) forms[s] = dst.copyForeignObject(QPDFPageObjectHelper(src[s]).getFormXObjectForPage());
			QPDFPageObjectHelper page(pages[i]);
			OH res = resources(page, "/XObject");
			int suffix = 1;
			string name = res.getUniqueResourceName("/CDMerge", suffix);
			res.getKey("/XObject").replaceKey(name, forms[s]);
			layer(dst, page, page.placeFormXObject(forms[s], name, page.getMediaBox().getArrayAsRectangle()), above);
		}
		return 0;
	});
}

static int encrypt(void* h, const char* owner, const char* user, int permissions, int bits)
{
	return guard([&] {
		Doc& d = doc(h);
		d.owner = owner ? owner : "";
		d.user = user ? user : "";
		d.permissions = permissions;
		d.bits = bits;
		return 0;
	});
}

extern "C" int DocEncrypt(void* h, const char* owner, const char* user, int permissions)
{
	return encrypt(h, owner, user, permissions, 40);
}

extern "C" int DocEncrypt128(void* h, const char* owner, const char* user, int permissions)
{
	return encrypt(h, owner, user, permissions, 128);
}

extern "C" int DocLinearize(void* h)
{
	return guard([&] { doc(h).linear = true; return 0; });
}

extern "C" int DocOptimize(void* h, int level)
{
	return guard([&] { doc(h).level = level; return 0; });
}

extern "C" int DocConvertToRTF(void* h, const char* file, unsigned options, int useTab)
{
	return guard([&] {
		Pages p(doc(h));
		string out = options == 3 ? "" : "{\\rtf1\\ansi\\deff0{\\fonttbl{\\f0 Helvetica;}}\n";
		for (int i = 0; i < p.count(); i++)
		{
			if (i) out += options == 3 ? "\f" : "\\page\n";
			for (string line : p.lines(i))
			{
				if (options == 3) { out += line + "\n"; continue; }
				string rtf;
				for (size_t k = 0; k < line.size();)
				{
					unsigned c = (unsigned char) line[k++];
					if (c == ' ' && useTab && k < line.size() && line[k] == ' ')
					{
						while (k < line.size() && line[k] == ' ') k++;
						rtf += "\\tab ";
						continue;
					}
					if (c >= 0x80)
					{
						int n = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : 1;
						for (c &= 0x3F >> n; n-- && k < line.size(); ) c = c << 6 | (line[k++] & 0x3F);
						rtf += "\\u" + std::to_string((short) c) + "?";
					}
					else rtf += strchr("\\{}", c) ? string("\\") + (char) c : string(1, (char) c);
				}
				out += rtf + "\\par\n";
			}
		}
		save(file, options == 3 ? out : out + "}\n");
		return 0;
	});
}

extern "C" int DocConvertToHTML(void* h, const char* file, unsigned options)
{
	return guard([&] {
		Pages p(doc(h));
		string head = "<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"></head><body>\n", out = head;
		for (int i = 0; i < p.count(); i++)
		{
			if (options == 1)
			{
				auto page = p.page(i);
				poppler::rectf r = page->page_rect();
				out += "<div style=\"position:relative;width:" + std::to_string(r.width()) + "pt;height:" + std::to_string(r.height()) + "pt\">\n";
				for (auto& box : page->text_list())
					out += "<span style=\"position:absolute;left:" + std::to_string(box.bbox().x()) + "pt;top:" + std::to_string(box.bbox().y())
						+ "pt\">" + xml(Pages::utf8(box.text())) + "</span>\n";
				out += "</div>\n";
				continue;
			}
			out += "<pre>\n";
			for (string line : p.lines(i)) out += xml(line) + "\n";
			out += "</pre>\n";
			if (options != 3) continue;
			save(numbered(file, i + 1), out + "</body></html>\n");
			out = head;
		}
		if (options != 3) save(file, out + "</body></html>\n");
		return 0;
	});
}

extern "C" int DocConvertToJPEG(void* h, const char* file, unsigned resolution, unsigned level)
{
	return guard([&] {
		Pages p(doc(h));
		poppler::page_renderer renderer;
		for (int i = 0; i < p.count(); i++)
		{
			poppler::image im = renderer.render_page(p.page(i).get(), resolution, resolution);
			if (!im.is_valid()) throw Error("cannot render page " + std::to_string(i + 1));
			tjhandle tj = tjInitCompress();
			unsigned char* jpeg = nullptr;
			unsigned long size = 0;
			int rc = tjCompress2(tj, (unsigned char*) im.const_data(), im.width(), im.bytes_per_row(), im.height(), TJPF_BGRA,
				&jpeg, &size, TJSAMP_420, std::max(1u, std::min(100u, level * 10)), 0);
			string data = rc ? "" : string((char*) jpeg, size);
			tjFree(jpeg);
			tjDestroy(tj);
			if (rc) throw Error("cannot compress page " + std::to_string(i + 1));
			save(numbered(file, i + 1), data);
		}
		return 0;
	});
}

extern "C" int DocConvertToEXCEL(void* h, const char* file, unsigned options)
{
	return guard([&] {
		Pages p(doc(h));
		string out = "<?xml version=\"1.0\"?>\n<Workbook xmlns=\"urn:schemas-microsoft-com:office:spreadsheet\" "
			"xmlns:ss=\"urn:schemas-microsoft-com:office:spreadsheet\">\n";
		for (int i = 0; i < p.count(); i++)
		{
			if (i == 0 || options == 1) out += (i ? "</Table></Worksheet>\n" : "") + string("<Worksheet ss:Name=\"")
				+ (options == 1 ? "Page" : "Sheet") + std::to_string(i + 1) + "\"><Table>\n";
			for (string line : p.lines(i))
			{
				out += "<Row>";
				for (size_t k = line.find_first_not_of(' '); k != string::npos; k = line.find_first_not_of(' ', k))
				{
					size_t end = line.find("  ", k);
					out += "<Cell><Data ss:Type=\"String\">" + xml(line.substr(k, end - k)) + "</Data></Cell>";
					k = end;
				}
				out += "</Row>\n";
			}
		}
		save(file, out + (p.count() ? "</Table></Worksheet>\n" : "") + "</Workbook>\n");
		return 0;
	});
}

extern "C" int SetLicenseKey(const char*, const char*)
{
	fail("the licence key was refused");
	return 0;
}

extern "C" void GetLastErrorMsg(char* msg, int max)
{
	snprintf(msg, max, "%s", lastError.c_str());
}

/*===================== Printers =====================*/

struct Settings
{
	std::map<string, string> params;	// names in lower case
	int imageOptions = 0, language = 0, simPostscript = 0, hMargin = 0, vMargin = 0, paperSize = 1, orientation = 1,
		jpegCompression = 0, jpegLevel = 0;
};
struct Printer
{
	string name, windowClass, watermark;
	Settings s;
	int wmSize = 0, wmAngle = 0, wmColor = 0, wmX = 0, wmY = 0, wmForeground = 0;
};
struct Mark { string title; int parent, page; };
struct Job { string file; int pages; std::vector<Mark> marks; };

static std::map<string, Printer> printers;
static std::map<intptr_t, Printer*> printerHandles;
static std::map<int, Job> jobs;
static string defaultPrinter, previousDefault;
static Display* display;

static Printer* printer(void* h)
{
	auto it = printerHandles.find((intptr_t) h);
	if (it != printerHandles.end()) return it->second;
	fail("no printer for this handle");
	return nullptr;
}

static string key(const char* name)
{
	string k = name ? name : "";
	for (char& c : k) c = tolower(c);
	return k;
}

// A device context value of a job's page: the job in the high bits, the page (0: the document) in the low 16.
static intptr_t dc(int job, int page)
{
	return (intptr_t) job << 16 | page;
}

// Posts the driver's event message to the captured window, as Mono's X11 driver takes a posted message.
static void post(Window window, int job, int event, intptr_t hdc)
{
	XEvent e = {};
	e.xclient.type = ClientMessage;
	e.xclient.window = window;
	e.xclient.message_type = XInternAtom(display, "_SWF_PostMessageAtom", False);
	e.xclient.format = 32;
	e.xclient.data.l[0] = window;
	e.xclient.data.l[1] = 0xC000 + XInternAtom(display, "PDF Driver Event", False);
	e.xclient.data.l[2] = job << 16 | event;
	e.xclient.data.l[3] = hdc;
	XSendEvent(display, window, False, NoEventMask, &e);
	XFlush(display);
}

static void watermark(QPDF& q, QPDFPageObjectHelper page, Printer& p)
{
	resources(page, "/Font").getKey("/Font").replaceKey("/CDWatermark", OH::parse("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>"));
	double a = p.wmAngle * M_PI / 180, top = page.getMediaBox().getArrayAsRectangle().ury;
	char content[256];
	snprintf(content, sizeof content, "q BT /CDWatermark %d Tf %.3f %.3f %.3f rg %.4f %.4f %.4f %.4f %d %.0f Tm (", p.wmSize,
		(p.wmColor & 0xFF) / 255.0, (p.wmColor >> 8 & 0xFF) / 255.0, (p.wmColor >> 16 & 0xFF) / 255.0,
		cos(a), sin(a), -sin(a), cos(a), p.wmX, top - p.wmY);
	layer(q, page, content + escape(p.watermark, "()\\", [](char c) { return "\\" + string(1, c); }) + ") Tj ET Q\n", p.wmForeground);
}

// Prints pages start..end of src, copies times over, to the printer's file; gives the job's id.
static int print(Printer& p, QPDF& src, int start, int end, int copies)
{
	std::vector<OH> pages = src.getAllPages();
	if (start < 1 || end > (int) pages.size() || start > end || copies < 1)
		throw Error("pages " + std::to_string(start) + " to " + std::to_string(end) + " are not in the document");
	string name = p.s.params["file name"], dir = p.s.params["file location"];
	if (name.empty()) throw Error("printer " + p.name + " has no file name");
	string file = dir.empty() ? name : dir + "/" + name;
	QPDF out;
	out.emptyPDF();
	for (int c = 0; c < copies; c++)
		for (int i = start; i <= end; i++) out.addPage(pages[i - 1], false);
	std::vector<OH> printed = out.getAllPages();
	if (!p.watermark.empty())
		for (OH& page : printed) watermark(out, page, p);
	QPDFWriter(out, file.c_str()).write();

	int job = jobs.empty() ? 1 : jobs.rbegin()->first + 1, n = printed.size();
	jobs[job] = Job{file, n};
	if (!(atoi(p.s.params["options"].c_str()) & 0x20) || p.windowClass.size() <= 6) return job;
	if (!display && !(display = XOpenDisplay(nullptr))) return job;
	Window window = strtoul(p.windowClass.c_str() + 6, nullptr, 10);	// "Window<id>", as libuser32's GetClassName names it
	post(window, job, 15, dc(job, 0));
	post(window, job, 5, dc(job, 0));
	post(window, job, 13, dc(job, 0));
	for (int i = 1; i <= n; i++)
	{
		post(window, job, 6, dc(job, i));
		post(window, job, 7, dc(job, i));
	}
	post(window, job, 8, dc(job, 0));
	post(window, job, 12, dc(job, 0));
	return job;
}

static void* init(const char* name)
{
	if (!name || !*name)
	{
		fail("no printer name");
		return nullptr;
	}
	Printer& p = printers[name];
	p.name = name;
	printerHandles[nextHandle] = &p;
	return (void*) nextHandle++;
}

extern "C" void* DriverInit(const char* name) { return init(name); }
extern "C" void* PDFDriverInit(const char* name) { return init(name); }
extern "C" void DriverEnd(void* h) { printerHandles.erase((intptr_t) h); }

extern "C" int SetPrinterParamStr(void* h, const char* name, const char* value)
{
	Printer* p = printer(h);
	if (p) p->s.params[key(name)] = value ? value : "";
	return p != nullptr;
}

extern "C" int GetPrinterParamStr(void* h, const char* name, char* value, int len)
{
	Printer* p = printer(h);
	return p ? snprintf(value, len, "%s", p->s.params[key(name)].c_str()) : 0;
}

extern "C" int SetPrinterParamInt(void* h, const char* name, int value)
{
	return SetPrinterParamStr(h, name, std::to_string(value).c_str());
}

extern "C" int GetPrinterParamInt(void* h, const char* name)
{
	Printer* p = printer(h);
	return p ? atoi(p->s.params[key(name)].c_str()) : 0;
}

#define SETTING(Get, Set, field) \
	extern "C" int Get(void* h) { Printer* p = printer(h); return p ? p->s.field : 0; } \
	extern "C" int Set(void* h, int value) { Printer* p = printer(h); if (p) p->s.field = value; return p != nullptr; }
SETTING(GetImageOptions, SetImageOptions, imageOptions)
SETTING(GetPrinterLanguage, SetPrinterLanguage, language)
SETTING(GetSimPostscript, SetSimPostscript, simPostscript)
SETTING(GetHorizontalMargin, SetHorizontalMargin, hMargin)
SETTING(GetVerticalMargin, SetVerticalMargin, vMargin)
SETTING(GetPaperSize, SetPaperSize, paperSize)
SETTING(GetOrientation, SetOrientation, orientation)
SETTING(GetJPEGCompression, SetJPEGCompression, jpegCompression)
SETTING(GetJPegLevel, SetJPegLevel, jpegLevel)

extern "C" int SetDefaultConfig(void* h)
{
	Printer* p = printer(h);
	if (p) p->s = Settings();
	return p != nullptr;
}

extern "C" int SetWatermark(void* h, const char* text, const char*, int size, int angle, int color, int x, int y, int foreground)
{
	Printer* p = printer(h);
	if (!p) return 0;
	p->watermark = text ? text : "";
	p->wmSize = size, p->wmAngle = angle, p->wmColor = color, p->wmX = x, p->wmY = y, p->wmForeground = foreground;
	return 1;
}

extern "C" int SetDefaultPrinter(void* h)
{
	Printer* p = printer(h);
	if (p) previousDefault = defaultPrinter, defaultPrinter = p->name;
	return p != nullptr;
}

extern "C" int RestoreDefaultPrinter(void* h)
{
	Printer* p = printer(h);
	if (p) defaultPrinter = previousDefault;
	return p != nullptr;
}

extern "C" int SendMessagesTo(void* h, const char* windowClass)
{
	Printer* p = printer(h);
	if (p) p->windowClass = windowClass ? windowClass : "";
	return p != nullptr;
}

extern "C" int DocPrint(void* h, const char* name, int start, int end, int copies)
{
	return guard([&] {
		QPDF& src = *doc(h).pdf;
		string printerName = name && *name ? name : defaultPrinter;
		auto it = printers.find(printerName);
		if (it == printers.end()) throw Error("no printer named \"" + printerName + "\"");
		return print(it->second, src, start, end, copies);
	});
}

extern "C" int BatchConvertEx(void* h, const char* file)
{
	Printer* p = printer(h);
	return p && guard([&] { auto q = load(file, ""); return print(*p, *q, 1, q->getAllPages().size(), 1); }) > 0;
}

extern "C" int EnablePrinter(void*, const char*, const char*)
{
	fail("the printer's licence code was refused");
	return 0;
}

// Adds a bookmark at the DC's page to the job's file, under bookmark parent (0: the top); gives its id.
extern "C" int SetBookmark(void* hDC, int parent, const char* title)
{
	return guard([&] {
		auto it = jobs.find((intptr_t) hDC >> 16);
		int page = (intptr_t) hDC & 0xFFFF;
		if (it == jobs.end() || page > it->second.pages) throw Error("unknown device context");
		Job& j = it->second;
		if (parent < 0 || parent > (int) j.marks.size()) throw Error("no bookmark " + std::to_string(parent));
		j.marks.push_back(Mark{title ? title : "", parent, page ? page : 1});
		auto q = load(j.file.c_str(), "");
		std::vector<OH> pages = q->getAllPages(), items;
		OH outlines = q->makeIndirectObject(OH::parse("<< /Type /Outlines >>"));
		std::vector<int> counts(j.marks.size() + 1);
		for (Mark& m : j.marks)
		{
			OH item = q->makeIndirectObject(OH::newDictionary()), up = m.parent ? items[m.parent - 1] : outlines;
			item.replaceKey("/Title", OH::newUnicodeString(m.title));
			item.replaceKey("/Dest", OH::newArray({pages[m.page - 1], OH::newName("/Fit")}));
			item.replaceKey("/Parent", up);
			if (up.hasKey("/Last")) item.replaceKey("/Prev", up.getKey("/Last")), up.getKey("/Last").replaceKey("/Next", item);
			else up.replaceKey("/First", item);
			up.replaceKey("/Last", item);
			items.push_back(item);
			for (int k = m.parent; k; k = j.marks[k - 1].parent) counts[k]++;
		}
		for (size_t k = 1; k < counts.size(); k++)
			if (counts[k]) items[k - 1].replaceKey("/Count", OH::newInteger(counts[k]));
		outlines.replaceKey("/Count", OH::newInteger(j.marks.size()));
		q->getRoot().replaceKey("/Outlines", outlines);
		QPDFWriter w(*q);
		w.setOutputMemory();
		w.write();
		save(j.file, bytes(w.getBufferSharedPointer()));
		return (int) j.marks.size();
	});
}
