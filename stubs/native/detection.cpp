// Stand-in for the vendor's native surveillance engine: still-image detection. It recognises nothing:
// the `# subject` lines of an image say what it holds; colour, face image and template are computed from
// the pixels, and the engine's settings decide what is kept. NSurveillanceEngine, its detection result
// and the detection details of one subject. Not the real library.
#include "surveillance.h"
#include <cmath>
#include <memory>
#include <set>
#include <sstream>

// Made in details.cpp.
NObject * NewVehicleDetails(const Subject & s);
NObject * NewClothingDetails(const Subject & s);
NObject * NewAgeGroupDetails(const Subject & s);
N_DECLARE_TYPE(NVehicleDetails)
N_DECLARE_TYPE(NClothingDetails)
N_DECLARE_TYPE(NAgeGroupDetails)

N_DEFINE_TYPE(NSurveillanceProgressCallback, NCallbackType())
N_DEFINE_TYPE(NSurveillanceDetectionDetails, NObjectType())
N_DEFINE_TYPE(NSurveillanceDetectionResult, NObjectType())
N_DEFINE_TYPE(NSurveillanceEngine, NObjectType(), SURVEILLANCE_DETECTION_PROPERTIES)

// Subjects: `subject LABEL KIND X Y W H [key=value ...]`; a word without '=' continues the value before
// it, so `plate=AB 123` keeps its space.

int Subject::Modality() const { return kind == "face" ? MOD_FACES : kind == "plate" ? MOD_LPR : MOD_VEHICLES_AND_HUMANS; }

std::string Subject::Key(const std::string & k, const std::string & def) const
{
	auto it = keys.find(k);
	return it == keys.end() ? def : it->second;
}

std::vector<Subject> ParseSubjects(const NImageObj * img, std::vector<std::string> * warnings)
{
	static const std::set<std::string> kinds = {"face", "person", "car", "bus", "truck", "bike", "plate"};
	std::vector<Subject> r;
	for (auto & line : img->comments)
	{
		std::istringstream in(line);
		std::string word, key;
		if (!(in >> word) || word != "subject") continue;
		Subject s;
		bool ok = (in >> s.label >> s.kind >> s.rect.x >> s.rect.y >> s.rect.width >> s.rect.height) && kinds.count(s.kind) && s.rect.width > 0 && s.rect.height > 0;
		while (ok && in >> word)
		{
			size_t eq = word.find('=');
			if (eq == 0 || (eq == std::string::npos && key.empty())) ok = false;
			else if (eq == std::string::npos) s.keys[key] += " " + word;
			else s.keys[key = word.substr(0, eq)] = word.substr(eq + 1);
		}
		if (ok && s.keys.count("confidence"))
		{
			char * end;
			s.confidence = strtof(s.keys["confidence"].c_str(), &end);
			ok = *end == 0 && s.confidence >= 0 && s.confidence <= 100;
		}
		if (ok) r.push_back(s);
		else if (warnings) warnings->push_back("Subject line can't be read: " + line);
	}
	return r;
}

// Computed from the pixels.

static NObjectColorDetails ObjectColor(NImageObj * img, NRect r)
{
	static const int named[10][3] = {{255, 0, 0}, {255, 165, 0}, {255, 255, 0}, {0, 128, 0}, {0, 0, 255}, {192, 192, 192},
		{255, 255, 255}, {0, 0, 0}, {139, 69, 19}, {128, 128, 128}};
	NObjectColorDetails c{};
	double mean[3] = {};
	long n = 0;
	for (int y = std::max(0, r.y); y < std::min(img->height, r.y + r.height); y++)
		for (int x = std::max(0, r.x); x < std::min(img->width, r.x + r.width); x++, n++)
			for (int k = 0; k < 3; k++) mean[k] += img->rgb[((size_t)y * img->width + x) * 3 + k];
	if (!n) return c;
	double best = 1e9;
	for (int i = 0; i < 10; i++)
	{
		double d = std::sqrt(std::pow(mean[0] / n - named[i][0], 2) + std::pow(mean[1] / n - named[i][1], 2) + std::pow(mean[2] / n - named[i][2], 2));
		c.confidences[i] = (float)(100 * (1 - d / (255 * std::sqrt(3.0))));
		if (d < best)
		{
			best = d;
			c.color = 1 << i;
		}
	}
	return c;
}

std::vector<uint8_t> FaceTemplate(NImageObj * img, NRect r)
{
	std::vector<uint8_t> t(64);
	for (int cy = 0; cy < 8; cy++)
		for (int cx = 0; cx < 8; cx++)
		{
			int x0 = r.x + cx * r.width / 8, x1 = std::max(x0 + 1, r.x + (cx + 1) * r.width / 8);
			int y0 = r.y + cy * r.height / 8, y1 = std::max(y0 + 1, r.y + (cy + 1) * r.height / 8);
			long sum = 0, n = 0;
			for (int y = std::max(0, y0); y < std::min(img->height, y1); y++)
				for (int x = std::max(0, x0); x < std::min(img->width, x1); x++, n++)
				{
					const uint8_t * p = &img->rgb[((size_t)y * img->width + x) * 3];
					sum += (p[0] * 299 + p[1] * 587 + p[2] * 114) / 1000;
				}
			t[cy * 8 + cx] = n ? (uint8_t)(sum / n) : 0;
		}
	return t;
}

int MatchScore(const std::vector<uint8_t> & a, const std::vector<uint8_t> & b)
{
	if (a.empty() || a.size() != b.size()) return 0;
	double diff = 0;
	for (size_t i = 0; i < a.size(); i++) diff += std::abs(a[i] - b[i]);
	return (int)std::lround(100 - diff / a.size() * 100 / 255);
}

// Detection.

NSurveillanceDetectionDetailsObj::NSurveillanceDetectionDetailsObj() : NObject(NSurveillanceDetectionDetailsType()) {}
NSurveillanceDetectionDetailsObj::~NSurveillanceDetectionDetailsObj()
{
	for (NObject * o : {face, plateDetails, vehicleDetails, clothingDetails, ageGroupDetails}) NUnref(o);
}

static int64_t Setting(NObject * settings, const char * name) { return NGetProp(settings, name).AsInt(); }

// The plate reading of a plate, or of any subject with a `plate` key; null when the settings drop it.
static NLicensePlateObj * ReadPlate(NObject * settings, const Subject & s, uint64_t frameIndex)
{
	std::string text = s.Key("plate"), value;
	for (char & c : text)
		if (c == 'O' && Setting(settings, "ObjectTracker.LicensePlateInterpretOasZero")) c = '0';
	for (char c : text)
		if (c != '-' && c != ' ') value += c;
	float ocr = strtof(s.Key("ocr", std::to_string(s.confidence)).c_str(), nullptr);
	if ((int64_t)value.size() < Setting(settings, "ObjectTracker.LicensePlateMinCharacterCount") || ocr < Setting(settings, "ObjectTracker.LicensePlateOcrThreshold")) return nullptr;
	NLicensePlateObj * p = new NLicensePlateObj();
	p->value = value;
	p->formattedValue = text;
	p->origin = s.Key("origin");
	p->plateType = s.Key("type");
	p->region = s.Key("region");
	p->detectionConfidence = s.confidence;
	p->ocrConfidence = ocr;
	p->characterHeight = (float)s.rect.height;
	p->rotation = strtof(s.Key("angle", "0").c_str(), nullptr);
	p->boundingBox = p->rectangle = s.rect;
	p->frameIndex = frameIndex;
	return p;
}

std::vector<NSurveillanceDetectionDetailsObj *> DetectSubjects(NObject * settings, NImageObj * img, int modalities, uint64_t frameIndex, std::vector<std::string> * warnings)
{
	std::vector<NSurveillanceDetectionDetailsObj *> r;
	for (const Subject & s : ParseSubjects(img, warnings))
	{
		int m = s.Modality();
		if (!(m & modalities) || s.confidence < Setting(settings, m == MOD_FACES ? "Faces.ConfidenceThreshold" : "ObjectTracker.DetectorThreshold")) continue;
		NLicensePlateObj * plate = s.kind == "plate" || s.keys.count("plate") ? ReadPlate(settings, s, frameIndex) : nullptr;
		if (s.kind == "plate" && !plate) continue;
		NSurveillanceDetectionDetailsObj * d = new NSurveillanceDetectionDetailsObj();
		d->subject = s;
		d->subjectType = m;
		d->rectangle = s.rect;
		d->detectionConfidence = s.confidence;
		d->color = ObjectColor(img, s.rect);
		static const std::vector<std::string> objectKinds = {"car", "person", "bus", "truck", "bike"};
		for (int i = 0; i < 5; i++)
			if (s.kind == objectKinds[i])
			{
				d->objectType.type = 1 << i;
				(&d->objectType.car)[i] = s.confidence;
			}
		if (s.kind == "face")
		{
			NImageObj * crop = NImageCrop(img, s.rect);
			d->face = new NFaceObj(crop);
			NUnref(crop);
			d->faceRectangle = s.rect;
		}
		if (plate)
		{
			NLicensePlateDetailsObj * p = new NLicensePlateDetailsObj();
			p->best.push_back((NLicensePlateObj *)NRef(plate));
			p->current.push_back(plate);
			d->plateDetails = p;
		}
		bool vehicle = s.kind == "car" || s.kind == "bus" || s.kind == "truck" || s.kind == "bike";
		if (vehicle && Setting(settings, "ObjectTracker.DetectVehicleDetails") && (s.keys.count("make") || s.keys.count("model") || s.keys.count("tags") || s.keys.count("angle")))
			d->vehicleDetails = NewVehicleDetails(s);
		bool clothing = false;
		for (const char * k : {"headwear", "torso", "arms", "legs", "feet", "gender"}) clothing |= s.keys.count(k) > 0;
		if (s.kind == "person" && clothing && Setting(settings, "ObjectTracker.DetectClothingDetails")) d->clothingDetails = NewClothingDetails(s);
		if (s.kind == "person" && s.keys.count("age") && Setting(settings, "ObjectTracker.ObjectsEstimateAgeGroup")) d->ageGroupDetails = NewAgeGroupDetails(s);
		r.push_back(d);
	}
	return r;
}

// NSurveillanceEngine.

struct NSurveillanceEngineObj : NObject
{
	std::atomic<bool> initialized{false};
	NSurveillanceEngineObj() : NObject(NSurveillanceEngineType()) {}
};

struct NSurveillanceDetectionResultObj : NObject
{
	NImageObj * image;
	int modality;
	std::vector<NSurveillanceDetectionDetailsObj *> details;
	NSurveillanceDetectionResultObj(NImageObj * img, int m) : NObject(NSurveillanceDetectionResultType()), image((NImageObj *)NRef(img)), modality(m) {}
	~NSurveillanceDetectionResultObj()
	{
		NUnref(image);
		for (auto d : details) NUnref(d);
	}
};

static NSurveillanceEngineObj * Engine(void * h) { return NArg<NSurveillanceEngineObj>(h, NSurveillanceEngineType()); }

N_API NResult NSurveillanceEngineCreate(void ** phValue)
{
	N_BEGIN
	*phValue = new NSurveillanceEngineObj();
	N_END
}

N_API NResult NSurveillanceEngineInitWithProgress(void * hEngine, void * hCallback)
{
	N_BEGIN
	NSurveillanceEngineObj * e = Engine(hEngine);
	NCallbackObj * cb = NArgOrNull<NCallbackObj>(hCallback, NCallbackType());
	int modalities = (int)Setting(e, "ModalityType"), count = 0;
	for (int m : {MOD_FACES, MOD_VEHICLES_AND_HUMANS, MOD_LPR}) count += (modalities & m) != 0;
	for (int step = 1; cb && step <= count; step++)
	{
		int r = ((NSurveillanceProgressProc)cb->fn)(hEngine, step, count, cb->param);
		if (r < 0) return r; // the callback has set the last error
	}
	e->initialized = true;
	N_END
}

// Detects with the engine's settings, `parameters` (`Name=Value;...`) overriding them for this call
// alone, and the modalities of the override, or of ModalityType when it is 0.
static NObject * Detect(void * hEngine, void * hImage, const std::string & parameters, int modalityOverride)
{
	NSurveillanceEngineObj * e = Engine(hEngine);
	NImageObj * img = NArg<NImageObj>(hImage, NImageType());
	if (!e->initialized) NThrow(N_E_INVALID_OPERATION, "The engine is not initialized: call Initialize before Detect");
	struct Settings : NObject { Settings() : NObject(NSurveillanceEngineType()) {} };
	std::unique_ptr<NObject, void (*)(NObject *)> guard(new Settings(), NUnref);
	NObject & settings = *guard;
	{
		std::lock_guard<std::mutex> g(e->propsLock);
		settings.props = e->props;
	}
	std::istringstream in(parameters);
	for (std::string item; std::getline(in, item, ';');)
	{
		if (item.find_first_not_of(" ") == std::string::npos) continue;
		size_t eq = item.find('=');
		std::string name = item.substr(0, eq), text = eq == std::string::npos ? "" : item.substr(eq + 1);
		auto def = NSurveillanceEngineType()->defaults.find(name);
		if (eq == std::string::npos || def == NSurveillanceEngineType()->defaults.end()) NThrow(N_E_ARGUMENT, "Unknown parameter '" + name + "' in '" + parameters + "'");
		NValue v = def->second;
		char * end = nullptr;
		if (v.kind == NV_STRING) v.s = text;
		else if (v.kind == NV_BOOL && (text == "true" || text == "false")) v.i = text == "true";
		else if (v.kind == NV_FLOAT) v.d = strtod(text.c_str(), &end);
		else v.i = strtoll(text.c_str(), &end, 10);
		if (end && (end == text.c_str() || *end)) NThrow(N_E_ARGUMENT, "Parameter '" + name + "' has a bad value '" + text + "'");
		settings.props[name] = v;
	}
	int modalities = modalityOverride ? modalityOverride : (int)Setting(&settings, "ModalityType");
	NSurveillanceDetectionResultObj * r = new NSurveillanceDetectionResultObj(img, modalities);
	r->details = DetectSubjects(&settings, img, modalities, 0, nullptr);
	return r;
}

N_API NResult NSurveillanceEngineDetect(void * hEngine, void * hImage, void ** phValue)
{
	N_BEGIN
	*phValue = Detect(hEngine, hImage, "", 0);
	N_END
}

N_API NResult NSurveillanceEngineDetectAsync(void * hEngine, void * hImage, void ** phAsyncOperation)
{
	N_BEGIN
	*phAsyncOperation = NAsyncRun([&](NObject ** pResult) { *pResult = Detect(hEngine, hImage, "", 0); return N_OK; });
	N_END
}

N_API NResult NSurveillanceEngineDetectWithParametersN(void * hEngine, void * hImage, void * hParameters, int modalityOverride, void ** phValue)
{
	N_BEGIN
	*phValue = Detect(hEngine, hImage, NStringValue(hParameters), modalityOverride);
	N_END
}

N_API NResult NSurveillanceEngineDetectWithParametersAsyncN(void * hEngine, void * hImage, void * hParameters, int modalityOverride, void ** phAsyncOperation)
{
	N_BEGIN
	std::string parameters = NStringValue(hParameters);
	*phAsyncOperation = NAsyncRun([&](NObject ** pResult) { *pResult = Detect(hEngine, hImage, parameters, modalityOverride); return N_OK; });
	N_END
}

// NSurveillanceDetectionResult.

static NSurveillanceDetectionResultObj * Result(void * h) { return NArg<NSurveillanceDetectionResultObj>(h, NSurveillanceDetectionResultType()); }

N_API NResult NSurveillanceDetectionResultGetImage(void * h, void ** phValue) { N_BEGIN NOutObject(phValue, Result(h)->image); N_END }
N_API NResult NSurveillanceDetectionResultGetModalityType(void * h, int * pValue) { N_BEGIN *pValue = Result(h)->modality; N_END }
N_API NResult NSurveillanceDetectionResultGetDetailsCount(void * h, int * pValue) { N_BEGIN *pValue = (int)Result(h)->details.size(); N_END }

N_API NResult NSurveillanceDetectionResultGetDetailsAt(void * h, int index, void ** phValue)
{
	N_BEGIN
	auto & d = Result(h)->details;
	if (index < 0 || index >= (int)d.size()) NThrow(N_E_INDEX_OUT_OF_RANGE, "Index " + std::to_string(index) + " is out of range");
	NOutObject(phValue, d[index]);
	N_END
}

N_API NResult NSurveillanceDetectionResultGetDetails(void * h, void ** parhValues, int * pCount)
{
	N_BEGIN
	auto & d = Result(h)->details;
	NOutObjects(parhValues, pCount, std::vector<NObject *>(d.begin(), d.end()));
	N_END
}

// NSurveillanceDetectionDetails: a getter and a setter for each part.

static NSurveillanceDetectionDetailsObj * Details(void * h) { return NArg<NSurveillanceDetectionDetailsObj>(h, NSurveillanceDetectionDetailsType()); }

N_API NResult NSurveillanceDetectionDetailsCreate(void ** phValue)
{
	N_BEGIN
	*phValue = new NSurveillanceDetectionDetailsObj();
	N_END
}

#define DETAILS_VALUE(Name, T, field) \
	N_API NResult NSurveillanceDetectionDetailsGet##Name(void * h, T * pValue) { N_BEGIN *pValue = Details(h)->field; N_END } \
	N_API NResult NSurveillanceDetectionDetailsSet##Name(void * h, T value) { N_BEGIN Details(h)->field = value; N_END }
#define DETAILS_STRUCT(Name, T, field) \
	N_API NResult NSurveillanceDetectionDetailsGet##Name(void * h, T * pValue) { N_BEGIN *pValue = Details(h)->field; N_END } \
	N_API NResult NSurveillanceDetectionDetailsSet##Name(void * h, const T * pValue) { N_BEGIN Details(h)->field = *pValue; N_END }
#define DETAILS_OBJECT(Name, ValueType, field) \
	N_API NResult NSurveillanceDetectionDetailsGet##Name(void * h, void ** phValue) { N_BEGIN NOutObject(phValue, Details(h)->field); N_END } \
	N_API NResult NSurveillanceDetectionDetailsSet##Name(void * h, void * hValue) \
	{ \
		N_BEGIN \
		NSurveillanceDetectionDetailsObj * d = Details(h); \
		NObject * old = d->field; \
		d->field = NRef(NArgOrNull<NObject>(hValue, ValueType())); \
		NUnref(old); \
		N_END \
	}
DETAILS_VALUE(SubjectType, int, subjectType)
DETAILS_VALUE(DetectionConfidence, float, detectionConfidence)
DETAILS_STRUCT(Rectangle, NRect, rectangle)
DETAILS_STRUCT(FaceRectangle, NRect, faceRectangle)
DETAILS_STRUCT(ObjectColor, NObjectColorDetails, color)
DETAILS_STRUCT(ObjectType, NObjectTypeDetails, objectType)
DETAILS_OBJECT(LicensePlateDetails, NLicensePlateDetailsType, plateDetails)
DETAILS_OBJECT(VehicleDetails, NVehicleDetailsType, vehicleDetails)
DETAILS_OBJECT(ClothingDetails, NClothingDetailsType, clothingDetails)
DETAILS_OBJECT(AgeGroupDetails, NAgeGroupDetailsType, ageGroupDetails)
DETAILS_OBJECT(Face, NFaceType, face)
