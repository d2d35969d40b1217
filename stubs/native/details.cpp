// Stand-in for the vendor's native surveillance engine: the detail objects of a detected subject
// (license plates, vehicle details and models, clothing, age group), name/confidence pairs and the
// short catalogues of makes, models, tags, clothing values and priority countries. Not the real library.
#include "surveillance.h"
#include <cmath>

N_DEFINE_TYPE(NNameConfidencePair, NObjectType())
N_DEFINE_TYPE(NVehicleOrientation, NObjectType())
N_DEFINE_TYPE(NAgeGroup, NObjectType())
N_DEFINE_TYPE(NLicensePlate, NObjectType())
N_DEFINE_TYPE(NLicensePlateDetails, NObjectType())
N_DEFINE_TYPE(NVehicleModel, NObjectType())
N_DEFINE_TYPE(NVehicleDetails, NObjectType())
N_DEFINE_TYPE(NClothingDetails, NObjectType())
N_DEFINE_TYPE(NAgeGroupDetails, NObjectType())

typedef std::pair<std::string, float> Pair;

static NNameConfidencePair OutPair(const Pair & p) { return {p.first.empty() ? nullptr : NStringNew(p.first), p.second}; }

static void OutPairs(NNameConfidencePair ** parValues, int * pCount, const std::vector<Pair> & items)
{
	std::vector<NNameConfidencePair> r;
	for (auto & p : items) r.push_back(OutPair(p));
	NOutArray(parValues, pCount, r);
}

static void OutStrings(void ** parhValues, int * pCount, const std::vector<std::string> & items)
{
	std::vector<void *> r;
	for (auto & s : items) r.push_back(NStringNew(s));
	NOutArray((void ***)parhValues, pCount, r);
}

template <class T> static const T & At(const std::vector<T> & items, int index)
{
	if (index < 0 || index >= (int)items.size()) NThrow(N_E_INDEX_OUT_OF_RANGE, "Index " + std::to_string(index) + " is out of range");
	return items[index];
}

static std::vector<std::string> Split(const std::string & s, char c)
{
	std::vector<std::string> r;
	for (size_t b = 0, e; b <= s.size(); b = e + 1)
	{
		e = s.find(c, b);
		if (e == std::string::npos) e = s.size();
		if (e > b) r.push_back(s.substr(b, e - b));
	}
	return r;
}

N_API NResult NNameConfidencePairCreate(void * hName, float confidence, NNameConfidencePair * pValue)
{
	N_BEGIN
	*pValue = {NRef(NArgOrNull<NObject>(hName, NStringType())), confidence};
	N_END
}

N_API NResult NNameConfidencePairDispose(NNameConfidencePair * pValue)
{
	NUnref((NObject *)pValue->hName);
	pValue->hName = nullptr;
	return N_OK;
}

// License plates.

NLicensePlateObj::NLicensePlateObj() : NObject(NLicensePlateType()) {}
NLicensePlateDetailsObj::NLicensePlateDetailsObj() : NObject(NLicensePlateDetailsType()) {}
NLicensePlateDetailsObj::~NLicensePlateDetailsObj()
{
	for (NLicensePlateObj * p : best) NUnref(p);
	for (NLicensePlateObj * p : current) NUnref(p);
}

static NLicensePlateObj * Plate(void * h) { return NArg<NLicensePlateObj>(h, NLicensePlateType()); }
#define PLATE_STRING(Name, field) N_API NResult NLicensePlateGet##Name(void * h, void ** phValue) { N_BEGIN NOutString(phValue, Plate(h)->field); N_END }
#define PLATE_VALUE(Name, T, field) N_API NResult NLicensePlateGet##Name(void * h, T * pValue) { N_BEGIN *pValue = Plate(h)->field; N_END }
PLATE_STRING(Value, value)
PLATE_STRING(FormattedValue, formattedValue)
PLATE_STRING(Origin, origin)
PLATE_STRING(Type, plateType)
PLATE_STRING(Region, region)
PLATE_VALUE(DetectionConfidence, float, detectionConfidence)
PLATE_VALUE(OcrConfidence, float, ocrConfidence)
PLATE_VALUE(CharacterHeight, float, characterHeight)
PLATE_VALUE(Rotation, float, rotation)
PLATE_VALUE(BoundingBox, NRect, boundingBox)
PLATE_VALUE(Rectangle, NRect, rectangle)
PLATE_VALUE(FrameIndex, uint64_t, frameIndex)

static NLicensePlateDetailsObj * Plates(void * h) { return NArg<NLicensePlateDetailsObj>(h, NLicensePlateDetailsType()); }
#define PLATE_LIST(Name, field) \
	N_API NResult NLicensePlateDetailsGet##Name##LicensePlateCount(void * h, int * pValue) { N_BEGIN *pValue = (int)Plates(h)->field.size(); N_END } \
	N_API NResult NLicensePlateDetailsGet##Name##LicensePlate(void * h, int index, void ** phValue) { N_BEGIN NOutObject(phValue, At(Plates(h)->field, index)); N_END } \
	N_API NResult NLicensePlateDetailsGet##Name##LicensePlates(void * h, void ** parhValues, int * pCount) \
	{ N_BEGIN auto & l = Plates(h)->field; NOutObjects(parhValues, pCount, std::vector<NObject *>(l.begin(), l.end())); N_END }
PLATE_LIST(Best, best)
PLATE_LIST(Current, current)

// Vehicles: orientation, models (make and model), tags.

struct NVehicleModelObj : NObject
{
	std::string make, model;
	float confidence;
	NVehicleModelObj(const std::string & ma, const std::string & mo, float c) : NObject(NVehicleModelType()), make(ma), model(mo), confidence(c) {}
};

struct NVehicleDetailsObj : NObject
{
	float angle, confidence;
	std::vector<NVehicleModelObj *> models;
	std::vector<Pair> tags;
	NVehicleDetailsObj(float a, float c) : NObject(NVehicleDetailsType()), angle(a), confidence(c) {}
	~NVehicleDetailsObj() { for (auto m : models) NUnref(m); }
};

NObject * NewVehicleDetails(const Subject & s)
{
	NVehicleDetailsObj * d = new NVehicleDetailsObj(strtof(s.Key("angle", "0").c_str(), nullptr), s.confidence);
	if (s.keys.count("make") || s.keys.count("model")) d->models.push_back(new NVehicleModelObj(s.Key("make"), s.Key("model"), s.confidence));
	for (auto & t : Split(s.Key("tags"), ',')) d->tags.push_back({t, s.confidence});
	return d;
}

static NVehicleDetailsObj * Vehicle(void * h) { return NArg<NVehicleDetailsObj>(h, NVehicleDetailsType()); }

N_API NResult NVehicleDetailsGetOrientation(void * h, int * pValue)
{
	N_BEGIN
	float a = std::fmod(Vehicle(h)->angle, 360.0f);
	*pValue = (int)std::lround((a < 0 ? a + 360 : a) / 45) % 8 * 45;
	N_END
}

N_API NResult NVehicleDetailsGetOrientationAngle(void * h, float * pValue) { N_BEGIN *pValue = Vehicle(h)->angle; N_END }
N_API NResult NVehicleDetailsGetOrientationConfidence(void * h, float * pValue) { N_BEGIN *pValue = Vehicle(h)->confidence; N_END }
N_API NResult NVehicleDetailsGetModelCount(void * h, int * pValue) { N_BEGIN *pValue = (int)Vehicle(h)->models.size(); N_END }
N_API NResult NVehicleDetailsGetModel(void * h, int index, void ** phValue) { N_BEGIN NOutObject(phValue, At(Vehicle(h)->models, index)); N_END }

N_API NResult NVehicleDetailsGetModels(void * h, void ** parhValues, int * pCount)
{
	N_BEGIN
	auto & m = Vehicle(h)->models;
	NOutObjects(parhValues, pCount, std::vector<NObject *>(m.begin(), m.end()));
	N_END
}

N_API NResult NVehicleDetailsGetTagCount(void * h, int * pValue) { N_BEGIN *pValue = (int)Vehicle(h)->tags.size(); N_END }
N_API NResult NVehicleDetailsGetTag(void * h, int index, NNameConfidencePair * pValue) { N_BEGIN *pValue = OutPair(At(Vehicle(h)->tags, index)); N_END }
N_API NResult NVehicleDetailsGetTags(void * h, NNameConfidencePair ** parValues, int * pCount) { N_BEGIN OutPairs(parValues, pCount, Vehicle(h)->tags); N_END }

static NVehicleModelObj * Model(void * h) { return NArg<NVehicleModelObj>(h, NVehicleModelType()); }
static std::vector<Pair> ModelValues(NVehicleModelObj * m) { return m->model.empty() ? std::vector<Pair>() : std::vector<Pair>{{m->model, m->confidence}}; }

N_API NResult NVehicleModelGetMake(void * h, NNameConfidencePair * pValue) { N_BEGIN NVehicleModelObj * m = Model(h); *pValue = OutPair({m->make, m->make.empty() ? 0 : m->confidence}); N_END }
N_API NResult NVehicleModelGetConfidence(void * h, float * pValue) { N_BEGIN *pValue = Model(h)->confidence; N_END }
N_API NResult NVehicleModelGetValueCount(void * h, int * pValue) { N_BEGIN *pValue = (int)ModelValues(Model(h)).size(); N_END }
N_API NResult NVehicleModelGetValue(void * h, int index, NNameConfidencePair * pValue) { N_BEGIN *pValue = OutPair(At(ModelValues(Model(h)), index)); N_END }
N_API NResult NVehicleModelGetValues(void * h, NNameConfidencePair ** parValues, int * pCount) { N_BEGIN OutPairs(parValues, pCount, ModelValues(Model(h))); N_END }
N_API NResult NVehicleModelGetMakeModelCount(void * h, int * pValue) { N_BEGIN Model(h); *pValue = 1; N_END }

N_API NResult NVehicleModelGetMakeModel(void * h, int index, NNameStringPair * pValue)
{
	N_BEGIN
	NVehicleModelObj * m = Model(h);
	if (index != 0) NThrow(N_E_INDEX_OUT_OF_RANGE, "Index " + std::to_string(index) + " is out of range");
	*pValue = NNameStringPairMake(m->make, m->model);
	N_END
}

N_API NResult NVehicleModelGetMakeModels(void * h, NNameStringPair ** parValues, int * pCount)
{
	N_BEGIN
	NVehicleModelObj * m = Model(h);
	NOutArray(parValues, pCount, std::vector<NNameStringPair>{NNameStringPairMake(m->make, m->model)});
	N_END
}

// The catalogue of makes and their models, and the tags.
static const std::vector<std::pair<std::string, std::vector<std::string>>> knownModels = {
	{"Ford", {"Fiesta", "Focus", "Transit"}}, {"Honda", {"Accord", "Civic"}},
	{"Toyota", {"Camry", "Corolla", "RAV4"}}, {"Volkswagen", {"Golf", "Passat", "Polo"}}};

N_API NResult NVehicleDetailsGetKnownMakes(void ** parhValues, int * pCount)
{
	N_BEGIN
	std::vector<std::string> r;
	for (auto & m : knownModels) r.push_back(m.first);
	OutStrings(parhValues, pCount, r);
	N_END
}

N_API NResult NVehicleDetailsGetKnownModelsByMake(void * hMake, void ** parhValues, int * pCount)
{
	N_BEGIN
	std::string make = NStringValue(hMake);
	std::vector<std::string> r;
	for (auto & m : knownModels)
		if (!hMake || m.first == make) r.insert(r.end(), m.second.begin(), m.second.end());
	OutStrings(parhValues, pCount, r);
	N_END
}

N_API NResult NVehicleDetailsGetKnownModels(void ** parhValues, int * pCount) { return NVehicleDetailsGetKnownModelsByMake(nullptr, parhValues, pCount); }

N_API NResult NVehicleDetailsGetKnownTags(void ** parhValues, int * pCount)
{
	N_BEGIN
	OutStrings(parhValues, pCount, {"ambulance", "police", "roof rack", "spoiler", "taxi"});
	N_END
}

// Clothing: gender and the five parts.

static const char * clothingParts[5] = {"headwear", "torso", "arms", "legs", "feet"};

struct NClothingDetailsObj : NObject
{
	int gender = 0; // NGender: Unspecified, Male, Female, Unknown
	uint8_t genderConfidence = 0;
	Pair parts[5];
	NClothingDetailsObj() : NObject(NClothingDetailsType()) {}
};

NObject * NewClothingDetails(const Subject & s)
{
	NClothingDetailsObj * d = new NClothingDetailsObj();
	if (s.keys.count("gender"))
	{
		std::string g = s.Key("gender");
		d->gender = g == "male" ? 1 : g == "female" ? 2 : 3;
		d->genderConfidence = d->gender == 3 ? 0 : (uint8_t)s.confidence;
	}
	for (int i = 0; i < 5; i++)
		if (s.keys.count(clothingParts[i])) d->parts[i] = {s.Key(clothingParts[i]), s.confidence};
	return d;
}

static NClothingDetailsObj * Clothing(void * h) { return NArg<NClothingDetailsObj>(h, NClothingDetailsType()); }

static std::vector<Pair> ClothingValues(NClothingDetailsObj * d)
{
	std::vector<Pair> r;
	for (auto & p : d->parts)
		if (!p.first.empty()) r.push_back(p);
	return r;
}

N_API NResult NClothingDetailsGetGender(void * h, int * pValue) { N_BEGIN *pValue = Clothing(h)->gender; N_END }
N_API NResult NClothingDetailsGetGenderConfidence(void * h, uint8_t * pValue) { N_BEGIN *pValue = Clothing(h)->genderConfidence; N_END }
N_API NResult NClothingDetailsGetHeadwear(void * h, NNameConfidencePair * pValue) { N_BEGIN *pValue = OutPair(Clothing(h)->parts[0]); N_END }
N_API NResult NClothingDetailsGetTorso(void * h, NNameConfidencePair * pValue) { N_BEGIN *pValue = OutPair(Clothing(h)->parts[1]); N_END }
N_API NResult NClothingDetailsGetArms(void * h, NNameConfidencePair * pValue) { N_BEGIN *pValue = OutPair(Clothing(h)->parts[2]); N_END }
N_API NResult NClothingDetailsGetLegs(void * h, NNameConfidencePair * pValue) { N_BEGIN *pValue = OutPair(Clothing(h)->parts[3]); N_END }
N_API NResult NClothingDetailsGetFeet(void * h, NNameConfidencePair * pValue) { N_BEGIN *pValue = OutPair(Clothing(h)->parts[4]); N_END }
N_API NResult NClothingDetailsGetValueCount(void * h, int * pValue) { N_BEGIN *pValue = (int)ClothingValues(Clothing(h)).size(); N_END }
N_API NResult NClothingDetailsGetValue(void * h, int index, NNameConfidencePair * pValue) { N_BEGIN *pValue = OutPair(At(ClothingValues(Clothing(h)), index)); N_END }
N_API NResult NClothingDetailsGetValues(void * h, NNameConfidencePair ** parValues, int * pCount) { N_BEGIN OutPairs(parValues, pCount, ClothingValues(Clothing(h))); N_END }

N_API NResult NClothingDetailsGetKnownValues(void ** parhValues, int * pCount)
{
	N_BEGIN
	OutStrings(parhValues, pCount, {"boots", "cap", "coat", "dress", "hat", "jacket", "long sleeves", "sandals", "shirt", "shoes",
		"short sleeves", "shorts", "skirt", "trousers"});
	N_END
}

N_API NResult NClothingDetailsGetKnownDetails(void ** parhValues, int * pCount)
{
	N_BEGIN
	OutStrings(parhValues, pCount, std::vector<std::string>(clothingParts, clothingParts + 5));
	N_END
}

// Age group: the group and the confidences of group, adult, child, senior, teenager.

static const char * ageGroups[5] = {"unknown", "adult", "child", "senior", "teenager"};

struct NAgeGroupDetailsObj : NObject
{
	int group = 0;
	float confidences[5] = {};
	NAgeGroupDetailsObj() : NObject(NAgeGroupDetailsType()) {}
};

NObject * NewAgeGroupDetails(const Subject & s)
{
	NAgeGroupDetailsObj * d = new NAgeGroupDetailsObj();
	for (int g = 1; g < 5; g++)
		if (s.Key("age") == ageGroups[g])
		{
			d->group = g;
			d->confidences[0] = d->confidences[g] = s.confidence;
		}
	return d;
}

static NAgeGroupDetailsObj * Age(void * h) { return NArg<NAgeGroupDetailsObj>(h, NAgeGroupDetailsType()); }
N_API NResult NAgeGroupDetailsGetGroup(void * h, int * pValue) { N_BEGIN *pValue = Age(h)->group; N_END }
N_API NResult NAgeGroupDetailsGetGroupConfidence(void * h, float * pValue) { N_BEGIN *pValue = Age(h)->confidences[0]; N_END }
N_API NResult NAgeGroupDetailsGetAdultConfidence(void * h, float * pValue) { N_BEGIN *pValue = Age(h)->confidences[1]; N_END }
N_API NResult NAgeGroupDetailsGetChildConfidence(void * h, float * pValue) { N_BEGIN *pValue = Age(h)->confidences[2]; N_END }
N_API NResult NAgeGroupDetailsGetSeniorConfidence(void * h, float * pValue) { N_BEGIN *pValue = Age(h)->confidences[3]; N_END }
N_API NResult NAgeGroupDetailsGetTeenagerConfidence(void * h, float * pValue) { N_BEGIN *pValue = Age(h)->confidences[4]; N_END }

// Countries whose plates can be given priority: code and name.
N_API NResult NSurveillanceGetSupportedPriorityCountryCodes(NNameStringPair ** parValues, int * pCount)
{
	N_BEGIN
	std::vector<NNameStringPair> r;
	for (auto & c : std::vector<std::pair<const char *, const char *>>{{"DE", "Germany"}, {"FR", "France"}, {"GB", "United Kingdom"},
		{"LT", "Lithuania"}, {"PL", "Poland"}, {"US", "United States"}})
		r.push_back(NNameStringPairMake(c.first, c.second));
	NOutArray(parValues, pCount, r);
	N_END
}
