// Stand-in for the vendor's native surveillance engine (libNSurveillance): declarations shared by its
// parts. It recognises nothing: each frame's `# subject` header lines say what the frame holds.
#pragma once
#include "core.h"

enum { MOD_FACES = 1, MOD_VEHICLES_AND_HUMANS = 2, MOD_LPR = 4, MOD_ALL = 7 };
enum { OBJ_CAR = 1, OBJ_PERSON = 2, OBJ_BUS = 4, OBJ_TRUCK = 8, OBJ_BIKE = 16 };

// Layouts match the managed structs in src/NSurveillanceObjectDetails.cs.
struct NObjectTypeDetails { int type; float car, person, bus, truck, bike; };
struct NObjectColorDetails { int color; float confidences[10]; }; // red, orange, yellow, green, blue, silver, white, black, brown, gray
struct NObjectDirectionDetails { int direction; float confidences[8]; }; // north, then clockwise
struct NNameConfidencePair { void * hName; float confidence; };

// One `# subject LABEL KIND X Y W H [key=value ...]` line.
struct Subject
{
	std::string label, kind;
	NRect rect{};
	float confidence = 90;
	std::map<std::string, std::string> keys;
	int Modality() const; // face: Faces, plate: LicensePlateRecognition, the rest: VehiclesAndHumans
	std::string Key(const std::string & k, const std::string & def = "") const;
};
// The subjects of a frame; lines that can't be read are skipped and described in *warnings.
std::vector<Subject> ParseSubjects(const NImageObj * img, std::vector<std::string> * warnings);

N_DECLARE_TYPE(NLicensePlate)
struct NLicensePlateObj : NObject
{
	std::string value, formattedValue, origin, plateType, region;
	float detectionConfidence = 0, ocrConfidence = 0, characterHeight = 0, rotation = 0;
	NRect boundingBox{}, rectangle{};
	uint64_t frameIndex = 0;
	NLicensePlateObj();
};
N_DECLARE_TYPE(NLicensePlateDetails)
struct NLicensePlateDetailsObj : NObject
{
	std::vector<NLicensePlateObj *> best, current; // counted
	NLicensePlateDetailsObj();
	~NLicensePlateDetailsObj();
};

// One detected subject, as NSurveillanceDetectionDetails shows it; event details hold one too.
N_DECLARE_TYPE(NSurveillanceDetectionDetails)
struct NSurveillanceDetectionDetailsObj : NObject
{
	Subject subject;        // what the frame said
	int subjectType = 0;    // modality
	NRect rectangle{}, faceRectangle{};
	float detectionConfidence = 0;
	NObjectColorDetails color{};
	NObjectTypeDetails objectType{};
	NObject * face = nullptr, * plateDetails = nullptr, * vehicleDetails = nullptr, * clothingDetails = nullptr, * ageGroupDetails = nullptr; // counted
	NSurveillanceDetectionDetailsObj();
	~NSurveillanceDetectionDetailsObj();
};

// Detects the subjects of one image with the settings of `settings` (an engine or a surveillance:
// both declare the detection property names) and the modalities asked for. Returns new references.
std::vector<NSurveillanceDetectionDetailsObj *> DetectSubjects(NObject * settings, NImageObj * img, int modalities, uint64_t frameIndex, std::vector<std::string> * warnings);

// A face's template: its pixels reduced to 8x8 grey, 64 bytes; the match score of two templates.
std::vector<uint8_t> FaceTemplate(NImageObj * img, NRect r);
int MatchScore(const std::vector<uint8_t> & a, const std::vector<uint8_t> & b);

// The property names shared by NSurveillanceEngine and NSurveillance, with their defaults.
#define SURVEILLANCE_DETECTION_PROPERTIES \
	{"ModalityType", NValue::Int(MOD_ALL)}, {"ThreadCount", NValue::Int(1)}, {"UseGpu", NValue::Bool(false)}, \
	{"GpuIndices", NValue::Int(-1)}, {"EnableGpuLowMemoryMode", NValue::Bool(false)}, \
	{"Faces.ConfidenceThreshold", NValue::Int(50)}, {"Faces.QualityThreshold", NValue::Int(0)}, \
	{"Faces.MinimalInterOcularDistance", NValue::Int(8)}, {"Faces.TemplateSize", NValue::Int(128)}, \
	{"Faces.DetectMasks", NValue::Bool(false)}, \
	{"ObjectTracker.DetectorScaling", NValue::Int(1)}, {"ObjectTracker.DetectorThreshold", NValue::Int(50)}, \
	{"ObjectTracker.LicensePlateDetectorScaling", NValue::Int(1)}, {"ObjectTracker.LicensePlateDetectorThreshold", NValue::Int(50)}, \
	{"ObjectTracker.LicensePlateOcrThreshold", NValue::Int(50)}, {"ObjectTracker.LicensePlateInterpretOasZero", NValue::Bool(false)}, \
	{"ObjectTracker.LicensePlateMinCharacterCount", NValue::Int(3)}, {"ObjectTracker.LicensePlateEnableTemplateMatching", NValue::Bool(false)}, \
	{"ObjectTracker.LicensePlatePriorityCountries", NValue::Str("")}, \
	{"ObjectTracker.DetectClothingDetails", NValue::Bool(true)}, {"ObjectTracker.DetectVehicleDetails", NValue::Bool(true)}, \
	{"ObjectTracker.ObjectsEstimateAgeGroup", NValue::Bool(true)}

// Search areas (search_area.cpp).
enum { AREA_INCLUDE = 1, AREA_EXCLUDE = 2 };
N_DECLARE_TYPE(NSearchArea)
N_DECLARE_TYPE(NRectangleSearchArea)
N_DECLARE_TYPE(NPolygonSearchArea)
struct NSearchAreaObj : NObject
{
	std::mutex lock;
	int areaType = AREA_INCLUDE;
	NRectF rect{};                // NRectangleSearchArea
	std::vector<NPointF> points;  // NPolygonSearchArea
	explicit NSearchAreaObj(NType * t);
	bool Contains(float x, float y);  // the point lies inside the rectangle or polygon
	bool ContainsRect(NRect r);       // the whole rectangle lies inside
};

// Watch-list match results (search_area.cpp).
N_DECLARE_TYPE(NsedMatchResult)
struct NsedMatchResultObj : NObject
{
	std::string id;
	int score;
	NObject * details; // NMatchingDetails or null; counted
	NsedMatchResultObj(const std::string & i, int s, NObject * d);
	~NsedMatchResultObj();
};

// Types defined in one part and used by another.
N_DECLARE_TYPE(NSurveillance)                   // runtime.cpp
N_DECLARE_TYPE(NSurveillanceProgressCallback)   // detection.cpp
// Progress callback signature: int (*)(void * hSender, int progress, int maximum, void * pParam).
typedef int (*NSurveillanceProgressProc)(void * hSender, int progress, int maximum, void * pParam);
