// Stand-in for the vendor's native core library (libNCore): the object model that the managed core
// stand-in (stubs/Neurotec) and the engine stand-in (libNSurveillance) share. Not the real library.
#pragma once
#include <atomic>
#include <cstdint>
#include <cstdlib>
#include <initializer_list>
#include <map>
#include <mutex>
#include <stdexcept>
#include <string>
#include <utility>
#include <vector>

#define N_API extern "C" __attribute__((visibility("default")))

typedef int NResult;
enum
{
	N_OK = 0,
	N_E_FAILED = -1,
	N_E_ARGUMENT = -2,
	N_E_ARGUMENT_NULL = -3,
	N_E_INDEX_OUT_OF_RANGE = -4,
	N_E_INVALID_OPERATION = -5,
	N_E_NOT_SUPPORTED = -6,
	N_E_IO = -7
};

struct NRect { int x, y, width, height; };
struct NRectF { float x, y, width, height; };
struct NPointF { float x, y; };

// A named property value. Kinds as the managed side sends them.
enum { NV_BOOL = 1, NV_INT = 2, NV_FLOAT = 3, NV_STRING = 4 };
struct NValue
{
	int kind = NV_INT;
	int64_t i = 0;
	double d = 0;
	std::string s;
	static NValue Bool(bool v) { NValue r; r.kind = NV_BOOL; r.i = v; return r; }
	static NValue Int(int64_t v) { NValue r; r.kind = NV_INT; r.i = v; return r; }
	static NValue Float(double v) { NValue r; r.kind = NV_FLOAT; r.d = v; return r; }
	static NValue Str(const std::string & v) { NValue r; r.kind = NV_STRING; r.s = v; return r; }
	int64_t AsInt() const { return kind == NV_FLOAT ? (int64_t)d : i; }
	double AsFloat() const { return kind == NV_FLOAT ? d : (double)i; }
};

struct NType;

// Every native object. Handles that cross to managed code are NObject pointers.
struct NObject
{
	std::atomic<int> refs{1};
	NType * type;
	uint64_t serial;
	NObject * owner = nullptr; // not counted; read through NGetOwner
	uint64_t ownerSerial = 0;
	std::mutex propsLock;
	std::map<std::string, NValue> props; // values set on this object; defaults live on the type
	explicit NObject(NType * t);
	virtual ~NObject();
};

struct NType : NObject
{
	std::string name;
	NType * base;
	std::map<std::string, NValue> defaults; // the property names this type (and its subtypes) accept
	NType(const char * name, NType * base, std::initializer_list<std::pair<const char *, NValue>> props = {});
};

// Thrown inside entry points; N_END turns it into a code and a last error.
struct NException : std::runtime_error
{
	int code;
	NException(int c, const std::string & m) : std::runtime_error(m), code(c) {}
};

NType * NObjectType();
NObject * NRef(NObject * o);              // one more reference; null-safe; returns o
void NUnref(NObject * o);                  // one less; deletes at zero; null-safe
bool NIsA(const NObject * o, const NType * t);
void NSetOwner(NObject * o, NObject * owner);
NObject * NGetOwner(NObject * o);          // new reference or null
NResult NSetError(NResult code, const std::string & message); // sets this thread's last error, returns code
[[noreturn]] void NThrow(int code, const std::string & message);
std::string NLastErrorMessage();

// Handle argument checks: throw NException (argument null / wrong type).
template <class T> T * NArg(void * h, NType * t)
{
	if (!h) NThrow(N_E_ARGUMENT_NULL, "Object handle is null");
	NObject * o = (NObject *)h;
	if (!NIsA(o, t)) NThrow(N_E_ARGUMENT, "Object is not of type " + std::string(t->name));
	return (T *)o;
}
template <class T> T * NArgOrNull(void * h, NType * t) { return h ? NArg<T>(h, t) : nullptr; }

#define N_BEGIN try {
#define N_END \
	} \
	catch (const NException & e) { return NSetError(e.code, e.what()); } \
	catch (const std::exception & e) { return NSetError(N_E_FAILED, e.what()); } \
	return N_OK;

// Declares `NType * Name##Type()` (C++) and the exported `Name##TypeOf(HNObject *)`.
#define N_DECLARE_TYPE(Name) NType * Name##Type();
#define N_DEFINE_TYPE(Name, BaseType, ...) \
	NType * Name##Type() { static NType * t = new NType(#Name, BaseType, {__VA_ARGS__}); return t; } \
	N_API NResult Name##TypeOf(void ** phValue) { if (!phValue) return NSetError(N_E_ARGUMENT_NULL, "phValue"); *phValue = NRef(Name##Type()); return N_OK; }

// Properties: NGetProp reads the object's value or the declared default; unknown names throw.
NValue NGetProp(NObject * o, const std::string & name);
void NSetProp(NObject * o, const std::string & name, const NValue & v);

// Strings (native string objects).
N_DECLARE_TYPE(NString)
struct NStringObj : NObject { std::string value; explicit NStringObj(const std::string & v); };
NObject * NStringNew(const std::string & v);    // new reference
std::string NStringValue(void * hString);       // "" for a null handle
void NOutString(void ** phValue, const std::string & v); // *phValue = new string
// Arrays handed over to managed code: malloc'd, freed by the managed side through NFree.
void NOutObjects(void ** parhValues, int * pCount, const std::vector<NObject *> & items); // new references
template <class T> void NOutArray(T ** parValues, int * pCount, const std::vector<T> & items)
{
	*parValues = (T *)malloc(sizeof(T) * (items.empty() ? 1 : items.size()));
	for (size_t i = 0; i < items.size(); i++) (*parValues)[i] = items[i];
	*pCount = (int)items.size();
}
template <class T> void NOutObject(void ** phValue, T * o) { *phValue = NRef(o); }

// Callbacks: a function pointer and its parameter; two compare equal when both match. The last
// argument of every callback signature is the parameter.
N_DECLARE_TYPE(NCallback)
struct NCallbackObj : NObject
{
	void * fn;
	void * param;
	void (*freeFn)(void *);
	NCallbackObj(void * f, void * p, void (*ff)(void *));
	~NCallbackObj();
};
struct NCallbackList
{
	std::mutex lock;
	std::vector<std::pair<int, NCallbackObj *>> items; // (key, callback); key is e.g. the event type
	void Add(void * hCallback, int key = 0);          // keeps its own reference
	void Remove(void * hCallback, int key = 0);       // throws N_E_ARGUMENT when not there
	std::vector<NCallbackObj *> Snapshot(int key);    // those of key and of -1 (any); new references, to be NUnref'd
	~NCallbackList();
};

// Errors as objects.
N_DECLARE_TYPE(NError)
struct NErrorObj : NObject { int code; std::string message; NErrorObj(int c, const std::string & m); };
NObject * NErrorNew(int code, const std::string & message); // new reference

// Finished asynchronous operations: run fn now and keep its result object or the error it left.
N_DECLARE_TYPE(NAsyncOperation)
struct NAsyncOperationObj : NObject { NObject * result = nullptr; NObject * error = nullptr; NAsyncOperationObj(); ~NAsyncOperationObj(); };
template <class F> NObject * NAsyncRun(F fn) // fn: NResult(NObject ** pResult); result is a new reference
{
	NAsyncOperationObj * op = new NAsyncOperationObj();
	NObject * result = nullptr;
	NResult r;
	try { r = fn(&result); }
	catch (const NException & e) { r = NSetError(e.code, e.what()); }
	catch (const std::exception & e) { r = NSetError(N_E_FAILED, e.what()); }
	if (r < 0) op->error = NErrorNew(r, NLastErrorMessage());
	else op->result = result;
	return op;
}

// Buffers and images.
N_DECLARE_TYPE(NBuffer)
struct NBufferObj : NObject { std::vector<uint8_t> data; explicit NBufferObj(std::vector<uint8_t> d); };
N_DECLARE_TYPE(NImage)
struct NImageObj : NObject
{
	int width, height;
	std::vector<uint8_t> rgb;           // width * height * 3
	std::vector<std::string> comments;  // header comment lines, without '#', trimmed
	NImageObj(int w, int h, std::vector<uint8_t> px, std::vector<std::string> c);
};
// Reads one binary PPM (P6, maxval 255) from data at pos, advancing pos; throws NException on a bad one.
NImageObj * NReadPpm(const std::string & data, size_t & pos);
NImageObj * NImageCrop(NImageObj * img, NRect r); // new image of the part inside img

// Media.
enum { N_MEDIA_STATE_STOPPED = 0, N_MEDIA_STATE_PAUSED = 1, N_MEDIA_STATE_RUNNING = 2 };
N_DECLARE_TYPE(NMediaFormat)
struct NMediaFormatObj : NObject { int width, height; NMediaFormatObj(int w, int h); };
N_DECLARE_TYPE(NMediaReader)
struct NMediaReaderObj : NObject
{
	std::string fileName;
	std::vector<NImageObj *> frames; // the frames read, each 40 ms
	std::string error;               // why reading stopped before the end of the file, or ""
	explicit NMediaReaderObj(const std::string & file); // throws N_E_IO when the file can't be opened
	~NMediaReaderObj();
};
N_DECLARE_TYPE(NVideoSample)
struct NVideoSampleObj : NObject { NImageObj * image; int64_t timeStamp, duration; NVideoSampleObj(NImageObj * img, int64_t ts, int64_t dur); ~NVideoSampleObj(); };

// Devices: one camera when NSURVEILLANCE_CAMERA names a PPM video.
N_DECLARE_TYPE(NCamera)
struct NCameraObj : NObject { std::string displayName, fileName; NCameraObj(const std::string & n, const std::string & f); };
N_DECLARE_TYPE(NDeviceManager)
struct NDeviceManagerObj : NObject { std::vector<NCameraObj *> devices; NDeviceManagerObj(); ~NDeviceManagerObj(); };

// Biometrics.
N_DECLARE_TYPE(NFace)
struct NFaceObj : NObject { NImageObj * image; explicit NFaceObj(NImageObj * img); ~NFaceObj(); };
N_DECLARE_TYPE(NLAttributes)
struct NLAttributesObj : NObject { NRect boundingRect; explicit NLAttributesObj(NRect r); };
N_DECLARE_TYPE(NLTemplate)
struct NLTemplateObj : NObject { std::vector<uint8_t> data; explicit NLTemplateObj(std::vector<uint8_t> d); };
N_DECLARE_TYPE(NMatchingDetails)
struct NMatchingDetailsObj : NObject { int score; explicit NMatchingDetailsObj(int s); };
N_DECLARE_TYPE(NModule)
struct NModuleObj : NObject { std::string name; int major, minor; NModuleObj(const std::string & n, int ma, int mi); };

// Pairs of native strings, as handed over in arrays of structs.
struct NNameStringPair { void * hName; void * hValue; };
NNameStringPair NNameStringPairMake(const std::string & name, const std::string & value); // new strings
