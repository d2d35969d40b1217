// Stand-in for the vendor's native core library (libNCore): reference-counted objects with types,
// owners and named properties; strings, errors, callbacks, finished async operations, buffers, PPM
// images and videos, a camera read from a file, and the biometric value objects. Not the real library.
#include "core.h"
#include <cstring>
#include <fstream>
#include <sstream>
#include <unordered_map>

static std::mutex aliveLock;
static std::unordered_map<NObject *, uint64_t> alive; // objects and their serials, for owners
static std::atomic<uint64_t> nextSerial{1};

NObject::NObject(NType * t) : type(t), serial(nextSerial++)
{
	std::lock_guard<std::mutex> g(aliveLock);
	alive[this] = serial;
}

NObject::~NObject() {}

NType::NType(const char * n, NType * b, std::initializer_list<std::pair<const char *, NValue>> props)
	: NObject(nullptr), name(n), base(b)
{
	refs = 1 << 30; // types live as long as the process
	for (auto & p : props) defaults[p.first] = p.second;
}

NType * NObjectType()
{
	static NType * t = new NType("NObject", nullptr);
	return t;
}
N_DEFINE_TYPE(NType, NObjectType())

NObject * NRef(NObject * o)
{
	if (o) o->refs++;
	return o;
}

void NUnref(NObject * o)
{
	if (!o || --o->refs != 0) return;
	{
		std::lock_guard<std::mutex> g(aliveLock);
		alive.erase(o);
	}
	delete o;
}

bool NIsA(const NObject * o, const NType * t)
{
	const NType * ot = o->type ? o->type : NTypeType();
	for (; ot; ot = ot->base)
		if (ot == t) return true;
	return false;
}

void NSetOwner(NObject * o, NObject * owner)
{
	o->owner = owner;
	o->ownerSerial = owner ? owner->serial : 0;
}

NObject * NGetOwner(NObject * o)
{
	std::lock_guard<std::mutex> g(aliveLock);
	auto it = alive.find(o->owner);
	if (!o->owner || it == alive.end() || it->second != o->ownerSerial) return nullptr;
	int r = o->owner->refs;
	while (r > 0 && !o->owner->refs.compare_exchange_weak(r, r + 1)) {}
	return r > 0 ? o->owner : nullptr;
}

static thread_local int lastErrorCode = 0;
static thread_local std::string lastErrorMessage;

NResult NSetError(NResult code, const std::string & message)
{
	lastErrorCode = code;
	lastErrorMessage = message;
	return code;
}

void NThrow(int code, const std::string & message) { throw NException(code, message); }

std::string NLastErrorMessage() { return lastErrorMessage; }

static const NValue * FindDefault(NType * t, const std::string & name)
{
	for (; t; t = t->base)
	{
		auto it = t->defaults.find(name);
		if (it != t->defaults.end()) return &it->second;
	}
	return nullptr;
}

static const NValue & CheckName(NObject * o, const std::string & name)
{
	const NValue * def = FindDefault(o->type, name);
	if (!def) NThrow(N_E_ARGUMENT, "Property '" + name + "' is not known for type " + o->type->name);
	return *def;
}

NValue NGetProp(NObject * o, const std::string & name)
{
	const NValue & def = CheckName(o, name);
	std::lock_guard<std::mutex> g(o->propsLock);
	auto it = o->props.find(name);
	return it == o->props.end() ? def : it->second;
}

void NSetProp(NObject * o, const std::string & name, const NValue & v)
{
	CheckName(o, name);
	std::lock_guard<std::mutex> g(o->propsLock);
	o->props[name] = v;
}

N_DEFINE_TYPE(NString, NObjectType())
NStringObj::NStringObj(const std::string & v) : NObject(NStringType()), value(v) {}
NObject * NStringNew(const std::string & v) { return new NStringObj(v); }
std::string NStringValue(void * h) { return h ? NArg<NStringObj>(h, NStringType())->value : std::string(); }
void NOutString(void ** phValue, const std::string & v) { *phValue = NStringNew(v); }

void NOutObjects(void ** parhValues, int * pCount, const std::vector<NObject *> & items)
{
	std::vector<void *> refs;
	for (NObject * o : items) refs.push_back(NRef(o));
	NOutArray((void ***)parhValues, pCount, refs);
}

N_DEFINE_TYPE(NCallback, NObjectType())
NCallbackObj::NCallbackObj(void * f, void * p, void (*ff)(void *)) : NObject(NCallbackType()), fn(f), param(p), freeFn(ff) {}
NCallbackObj::~NCallbackObj()
{
	if (freeFn) freeFn(param);
}

void NCallbackList::Add(void * hCallback, int key)
{
	NCallbackObj * cb = NArg<NCallbackObj>(hCallback, NCallbackType());
	std::lock_guard<std::mutex> g(lock);
	items.push_back({key, (NCallbackObj *)NRef(cb)});
}

void NCallbackList::Remove(void * hCallback, int key)
{
	NCallbackObj * cb = NArg<NCallbackObj>(hCallback, NCallbackType());
	NCallbackObj * found = nullptr;
	{
		std::lock_guard<std::mutex> g(lock);
		for (auto it = items.begin(); it != items.end(); ++it)
			if (it->first == key && it->second->fn == cb->fn && it->second->param == cb->param)
			{
				found = it->second;
				items.erase(it);
				break;
			}
	}
	if (!found) NThrow(N_E_ARGUMENT, "The callback is not registered");
	NUnref(found);
}

std::vector<NCallbackObj *> NCallbackList::Snapshot(int key)
{
	std::lock_guard<std::mutex> g(lock);
	std::vector<NCallbackObj *> r;
	for (auto & i : items)
		if (i.first == key || i.first == -1) r.push_back((NCallbackObj *)NRef(i.second));
	return r;
}

NCallbackList::~NCallbackList()
{
	for (auto & i : items) NUnref(i.second);
}

N_DEFINE_TYPE(NError, NObjectType())
NErrorObj::NErrorObj(int c, const std::string & m) : NObject(NErrorType()), code(c), message(m) {}
NObject * NErrorNew(int code, const std::string & message) { return new NErrorObj(code, message); }

N_DEFINE_TYPE(NAsyncOperation, NObjectType())
NAsyncOperationObj::NAsyncOperationObj() : NObject(NAsyncOperationType()) {}
NAsyncOperationObj::~NAsyncOperationObj()
{
	NUnref(result);
	NUnref(error);
}

N_DEFINE_TYPE(NBuffer, NObjectType())
NBufferObj::NBufferObj(std::vector<uint8_t> d) : NObject(NBufferType()), data(std::move(d)) {}

N_DEFINE_TYPE(NImage, NObjectType())
NImageObj::NImageObj(int w, int h, std::vector<uint8_t> px, std::vector<std::string> c)
	: NObject(NImageType()), width(w), height(h), rgb(std::move(px)), comments(std::move(c)) {}

static std::string Trim(const std::string & s)
{
	size_t b = s.find_first_not_of(" \t\r"), e = s.find_last_not_of(" \t\r");
	return b == std::string::npos ? std::string() : s.substr(b, e - b + 1);
}

NImageObj * NReadPpm(const std::string & data, size_t & pos)
{
	if (data.compare(pos, 2, "P6") != 0) NThrow(N_E_IO, "Not a binary PPM (P6) image at byte " + std::to_string(pos));
	pos += 2;
	std::vector<std::string> comments;
	long fields[3];
	for (int f = 0; f < 3; f++)
	{
		while (pos < data.size() && (isspace((unsigned char)data[pos]) || data[pos] == '#'))
		{
			if (data[pos] != '#') { pos++; continue; }
			size_t end = data.find('\n', pos);
			if (end == std::string::npos) end = data.size();
			comments.push_back(Trim(data.substr(pos + 1, end - pos - 1)));
			pos = end;
		}
		size_t start = pos;
		while (pos < data.size() && isdigit((unsigned char)data[pos])) pos++;
		if (start == pos) NThrow(N_E_IO, "Truncated PPM header");
		fields[f] = std::stol(data.substr(start, pos - start));
	}
	if (fields[2] != 255 || fields[0] <= 0 || fields[1] <= 0) NThrow(N_E_IO, "Unsupported PPM size or maxval");
	pos++; // the single white space before the pixels
	size_t size = (size_t)fields[0] * fields[1] * 3;
	if (pos + size > data.size()) NThrow(N_E_IO, "Truncated PPM pixel data");
	std::vector<uint8_t> px(data.begin() + pos, data.begin() + pos + size);
	pos += size;
	return new NImageObj((int)fields[0], (int)fields[1], std::move(px), std::move(comments));
}

NImageObj * NImageCrop(NImageObj * img, NRect r)
{
	int x0 = std::max(0, r.x), y0 = std::max(0, r.y);
	int x1 = std::min(img->width, r.x + r.width), y1 = std::min(img->height, r.y + r.height);
	int w = std::max(0, x1 - x0), h = std::max(0, y1 - y0);
	std::vector<uint8_t> px((size_t)w * h * 3);
	for (int y = 0; y < h; y++)
		memcpy(&px[(size_t)y * w * 3], &img->rgb[((size_t)(y0 + y) * img->width + x0) * 3], (size_t)w * 3);
	return new NImageObj(w, h, std::move(px), {});
}

static std::string ReadFile(const std::string & fileName)
{
	std::ifstream f(fileName, std::ios::binary);
	if (!f) NThrow(N_E_IO, "Cannot open file '" + fileName + "'");
	std::stringstream ss;
	ss << f.rdbuf();
	return ss.str();
}

N_DEFINE_TYPE(NMediaFormat, NObjectType())
NMediaFormatObj::NMediaFormatObj(int w, int h) : NObject(NMediaFormatType()), width(w), height(h) {}

N_DEFINE_TYPE(NMediaReader, NObjectType())
NMediaReaderObj::NMediaReaderObj(const std::string & file) : NObject(NMediaReaderType()), fileName(file)
{
	std::string data = ReadFile(file);
	size_t pos = 0;
	try
	{
		while (pos < data.size() && data.find_first_not_of(" \t\r\n", pos) != std::string::npos)
			frames.push_back(NReadPpm(data, pos));
	}
	catch (const NException & e)
	{
		error = "Frame " + std::to_string(frames.size()) + " can't be read: " + e.what();
	}
}
NMediaReaderObj::~NMediaReaderObj()
{
	for (NImageObj * f : frames) NUnref(f);
}

N_DEFINE_TYPE(NVideoSample, NObjectType())
NVideoSampleObj::NVideoSampleObj(NImageObj * img, int64_t ts, int64_t dur)
	: NObject(NVideoSampleType()), image((NImageObj *)NRef(img)), timeStamp(ts), duration(dur) {}
NVideoSampleObj::~NVideoSampleObj() { NUnref(image); }

N_DEFINE_TYPE(NCamera, NObjectType())
NCameraObj::NCameraObj(const std::string & n, const std::string & f) : NObject(NCameraType()), displayName(n), fileName(f) {}

N_DEFINE_TYPE(NDeviceManager, NObjectType())
NDeviceManagerObj::NDeviceManagerObj() : NObject(NDeviceManagerType())
{
	const char * file = getenv("NSURVEILLANCE_CAMERA");
	if (file && *file)
	{
		std::string name = file;
		devices.push_back(new NCameraObj("Camera (" + name.substr(name.find_last_of('/') + 1) + ")", name));
	}
}
NDeviceManagerObj::~NDeviceManagerObj()
{
	for (NCameraObj * d : devices) NUnref(d);
}

N_DEFINE_TYPE(NFace, NObjectType())
NFaceObj::NFaceObj(NImageObj * img) : NObject(NFaceType()), image((NImageObj *)NRef(img)) {}
NFaceObj::~NFaceObj() { NUnref(image); }
N_DEFINE_TYPE(NLAttributes, NObjectType())
NLAttributesObj::NLAttributesObj(NRect r) : NObject(NLAttributesType()), boundingRect(r) {}
N_DEFINE_TYPE(NLTemplate, NObjectType())
NLTemplateObj::NLTemplateObj(std::vector<uint8_t> d) : NObject(NLTemplateType()), data(std::move(d)) {}
N_DEFINE_TYPE(NMatchingDetails, NObjectType())
NMatchingDetailsObj::NMatchingDetailsObj(int s) : NObject(NMatchingDetailsType()), score(s) {}
N_DEFINE_TYPE(NModule, NObjectType())
NModuleObj::NModuleObj(const std::string & n, int ma, int mi) : NObject(NModuleType()), name(n), major(ma), minor(mi) {}

NNameStringPair NNameStringPairMake(const std::string & name, const std::string & value)
{
	return {NStringNew(name), NStringNew(value)};
}

// Entry points of the managed core stand-in.

N_API NResult NObjectRef(void * h) { NRef((NObject *)h); return N_OK; }
N_API NResult NObjectUnref(void * h) { NUnref((NObject *)h); return N_OK; }
N_API void NFree(void * p) { free(p); }

N_API NResult NObjectGetType(void * h, void ** phValue)
{
	N_BEGIN
	NObject * o = NArg<NObject>(h, NObjectType());
	*phValue = NRef(o->type ? o->type : NTypeType());
	N_END
}

N_API NResult NTypeGetNameN(void * h, void ** phValue)
{
	N_BEGIN
	NOutString(phValue, NArg<NType>(h, NTypeType())->name);
	N_END
}

N_API NResult NTypeGetBase(void * h, void ** phValue)
{
	N_BEGIN
	*phValue = NRef(NArg<NType>(h, NTypeType())->base);
	N_END
}

N_API NResult NObjectGetOwner(void * h, void ** phValue)
{
	N_BEGIN
	*phValue = NGetOwner(NArg<NObject>(h, NObjectType()));
	N_END
}

N_API NResult NObjectGetPropertyP(void * h, const char * name, int * pKind, int64_t * pValue, double * pFloat)
{
	N_BEGIN
	NValue v = NGetProp(NArg<NObject>(h, NObjectType()), name);
	*pKind = v.kind;
	*pValue = v.AsInt();
	*pFloat = v.AsFloat();
	N_END
}

N_API NResult NObjectSetPropertyP(void * h, const char * name, int kind, int64_t value, double floatValue)
{
	N_BEGIN
	NValue v = kind == NV_FLOAT ? NValue::Float(floatValue) : NValue::Int(value);
	v.kind = kind;
	NSetProp(NArg<NObject>(h, NObjectType()), name, v);
	N_END
}

N_API NResult NObjectGetPropertyStringP(void * h, const char * name, void ** phValue)
{
	N_BEGIN
	NValue v = NGetProp(NArg<NObject>(h, NObjectType()), name);
	*phValue = v.kind == NV_STRING && v.s.empty() ? nullptr : NStringNew(v.kind == NV_STRING ? v.s : std::to_string(v.i));
	N_END
}

N_API NResult NObjectSetPropertyStringP(void * h, const char * name, void * hValue)
{
	N_BEGIN
	NSetProp(NArg<NObject>(h, NObjectType()), name, NValue::Str(NStringValue(hValue)));
	N_END
}

N_API NResult NStringCreate(const char * value, void ** phValue)
{
	N_BEGIN
	*phValue = value ? NStringNew(value) : nullptr;
	N_END
}

N_API NResult NStringGetBuffer(void * h, const char ** pValue)
{
	N_BEGIN
	*pValue = NArg<NStringObj>(h, NStringType())->value.c_str();
	N_END
}

N_API NResult NCallbackCreate(void * fn, void * param, void (*freeFn)(void *), void ** phValue)
{
	N_BEGIN
	*phValue = new NCallbackObj(fn, param, freeFn);
	N_END
}

N_API NResult NErrorSetLast(int code, const char * message) { return NSetError(code, message ? message : ""); }

N_API NResult NErrorGetLastMessageN(void ** phValue)
{
	*phValue = NStringNew(lastErrorMessage);
	return N_OK;
}

N_API NResult NErrorGetInfoN(void * h, int * pCode, void ** phMessage)
{
	N_BEGIN
	NErrorObj * e = NArg<NErrorObj>(h, NErrorType());
	*pCode = e->code;
	NOutString(phMessage, e->message);
	N_END
}

N_API NResult NAsyncOperationGetResult(void * h, void ** phValue)
{
	N_BEGIN
	*phValue = NRef(NArg<NAsyncOperationObj>(h, NAsyncOperationType())->result);
	N_END
}

N_API NResult NAsyncOperationGetError(void * h, void ** phValue)
{
	N_BEGIN
	*phValue = NRef(NArg<NAsyncOperationObj>(h, NAsyncOperationType())->error);
	N_END
}

N_API NResult NBufferCreateFromData(const uint8_t * data, int size, void ** phValue)
{
	N_BEGIN
	*phValue = new NBufferObj(std::vector<uint8_t>(data, data + size));
	N_END
}

N_API NResult NBufferGetData(void * h, const uint8_t ** pData, int * pSize)
{
	N_BEGIN
	NBufferObj * b = NArg<NBufferObj>(h, NBufferType());
	*pData = b->data.data();
	*pSize = (int)b->data.size();
	N_END
}

N_API NResult NImageCreateFromFileP(const char * fileName, void ** phValue)
{
	N_BEGIN
	size_t pos = 0;
	*phValue = NReadPpm(ReadFile(fileName), pos);
	N_END
}

N_API NResult NImageGetSize(void * h, int * pWidth, int * pHeight)
{
	N_BEGIN
	NImageObj * i = NArg<NImageObj>(h, NImageType());
	*pWidth = i->width;
	*pHeight = i->height;
	N_END
}

N_API NResult NMediaReaderCreateP(const char * fileName, void ** phValue)
{
	N_BEGIN
	*phValue = new NMediaReaderObj(fileName);
	N_END
}

N_API NResult NMediaFormatGetSize(void * h, int * pWidth, int * pHeight)
{
	N_BEGIN
	NMediaFormatObj * f = NArg<NMediaFormatObj>(h, NMediaFormatType());
	*pWidth = f->width;
	*pHeight = f->height;
	N_END
}

N_API NResult NVideoSampleGetImage(void * h, void ** phValue)
{
	N_BEGIN
	*phValue = NRef(NArg<NVideoSampleObj>(h, NVideoSampleType())->image);
	N_END
}

N_API NResult NDeviceManagerGetDevices(void * h, void ** parhValues, int * pCount)
{
	N_BEGIN
	NDeviceManagerObj * m = NArg<NDeviceManagerObj>(h, NDeviceManagerType());
	NOutObjects(parhValues, pCount, std::vector<NObject *>(m->devices.begin(), m->devices.end()));
	N_END
}

N_API NResult NDeviceGetDisplayNameN(void * h, void ** phValue)
{
	N_BEGIN
	NOutString(phValue, NArg<NCameraObj>(h, NCameraType())->displayName);
	N_END
}

N_API NResult NFaceGetImage(void * h, void ** phValue)
{
	N_BEGIN
	*phValue = NRef(NArg<NFaceObj>(h, NFaceType())->image);
	N_END
}

N_API NResult NLAttributesGetBoundingRect(void * h, NRect * pValue)
{
	N_BEGIN
	*pValue = NArg<NLAttributesObj>(h, NLAttributesType())->boundingRect;
	N_END
}

N_API NResult NLTemplateSave(void * h, void ** phValue)
{
	N_BEGIN
	*phValue = new NBufferObj(NArg<NLTemplateObj>(h, NLTemplateType())->data);
	N_END
}

N_API NResult NMatchingDetailsGetScore(void * h, int * pValue)
{
	N_BEGIN
	*pValue = NArg<NMatchingDetailsObj>(h, NMatchingDetailsType())->score;
	N_END
}

N_API NResult NModuleGetInfoN(void * h, void ** phName, int * pMajor, int * pMinor)
{
	N_BEGIN
	NModuleObj * m = NArg<NModuleObj>(h, NModuleType());
	NOutString(phName, m->name);
	*pMajor = m->major;
	*pMinor = m->minor;
	N_END
}

N_API NResult NNameStringPairDispose(NNameStringPair * pValue)
{
	NUnref((NObject *)pValue->hName);
	NUnref((NObject *)pValue->hValue);
	pValue->hName = pValue->hValue = nullptr;
	return N_OK;
}
