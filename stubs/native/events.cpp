// Stand-in for the vendor's native surveillance engine: the details that surveillance events carry
// (NSurveillanceEventDetails), a subject's tracking history (NTrackingDetails) and the enum and struct
// types they use. runtime.cpp fills them while it runs a source. Not the real library.
#include "runtime.h"

N_DEFINE_TYPE(NSurveillanceEventDetails, NObjectType())
N_DEFINE_TYPE(NTrackingDetails, NObjectType())
N_DEFINE_TYPE(NSurveillanceModalityType, NObjectType())
N_DEFINE_TYPE(NSurveillanceObjectType, NObjectType())
N_DEFINE_TYPE(NSurveillanceObjectTypeDetails, NObjectType())
N_DEFINE_TYPE(NSurveillanceObjectColor, NObjectType())
N_DEFINE_TYPE(NSurveillanceObjectColorDetails, NObjectType())
N_DEFINE_TYPE(NSurveillanceObjectDirection, NObjectType())
N_DEFINE_TYPE(NSurveillanceObjectDirectionDetails, NObjectType())

static void Release(std::vector<NObject *> & items)
{
	for (NObject * o : items) NUnref(o);
	items.clear();
}

template <class T> static void OutAt(const std::vector<T *> & items, int index, void ** phValue)
{
	if (index < 0 || index >= (int)items.size()) NThrow(N_E_INDEX_OUT_OF_RANGE, "Index " + std::to_string(index) + " is out of range");
	NOutObject(phValue, items[index]);
}

NTrackingDetailsObj::NTrackingDetailsObj() : NObject(NTrackingDetailsType()) {}
NTrackingDetailsObj::~NTrackingDetailsObj()
{
	NUnref(attributes);
	Release(plates);
	Release(matches);
}

NSurveillanceEventDetailsObj::NSurveillanceEventDetailsObj() : NObject(NSurveillanceEventDetailsType()) {}
NSurveillanceEventDetailsObj::~NSurveillanceEventDetailsObj()
{
	for (NObject * o : {source, image, sample, error, (NObject *)subject, attributes, faceTemplate, subjectTemplate, plates, (NObject *)merged, (NObject *)splitFrom, (NObject *)best}) NUnref(o);
	for (auto * v : {&faces, &history, &bestMatches, &currentMatches}) Release(*v);
}

NSurveillanceEventDetailsObj * NSurveillanceEventDetailsObj::Copy()
{
	NSurveillanceEventDetailsObj * d = new NSurveillanceEventDetailsObj();
	d->traceIndex = traceIndex;
	d->modalityType = modalityType;
	d->frameIndex = frameIndex;
	d->timeStamp = timeStamp;
	d->videoTimeStamp = videoTimeStamp;
	d->direction = direction;
	d->source = NRef(source);
	d->image = NRef(image);
	d->sample = NRef(sample);
	d->error = NRef(error);
	d->subject = (NSurveillanceDetectionDetailsObj *)NRef(subject);
	d->attributes = NRef(attributes);
	d->faceTemplate = NRef(faceTemplate);
	d->subjectTemplate = NRef(subjectTemplate);
	d->plates = NRef(plates);
	d->merged = (NSurveillanceEventDetailsObj *)NRef(merged);
	d->splitFrom = (NSurveillanceEventDetailsObj *)NRef(splitFrom);
	d->best = (NSurveillanceEventDetailsObj *)NRef(best ? best : this);
	d->faces = Refs(faces);
	d->history = Refs(history);
	d->bestMatches = Refs(bestMatches);
	d->currentMatches = Refs(currentMatches);
	d->owner = owner;
	d->ownerSerial = ownerSerial;
	return d;
}

// NSurveillanceEventDetails.

static NSurveillanceEventDetailsObj * Details(void * h) { return NArg<NSurveillanceEventDetailsObj>(h, NSurveillanceEventDetailsType()); }
static NSurveillanceDetectionDetailsObj * SubjectOf(void * h)
{
	static NSurveillanceDetectionDetailsObj none; // a frame's details report nothing of a subject
	NSurveillanceDetectionDetailsObj * s = Details(h)->subject;
	return s ? s : &none;
}

#define NSED_VALUE(Name, T, expr) N_API NResult NsedGet##Name(void * h, T * pValue) { N_BEGIN *pValue = (expr); N_END }
#define NSED_OBJECT(Name, expr) N_API NResult NsedGet##Name(void * h, void ** phValue) { N_BEGIN *phValue = NRef(expr); N_END }
#define NSED_LIST(Name, field) \
	N_API NResult NsedGet##Name##Count(void * h, int * pValue) { N_BEGIN *pValue = (int)Details(h)->field.size(); N_END } \
	N_API NResult NsedGet##Name(void * h, int index, void ** phValue) { N_BEGIN OutAt(Details(h)->field, index, phValue); N_END } \
	N_API NResult NsedGet##Name##s(void * h, void ** parhValues, int * pCount) { N_BEGIN NOutObjects(parhValues, pCount, Details(h)->field); N_END }

NSED_VALUE(TraceIndex, int, Details(h)->traceIndex)
NSED_VALUE(FrameIndex, uint64_t, Details(h)->frameIndex)
NSED_VALUE(TimeStamp, int64_t, Details(h)->timeStamp)
NSED_VALUE(VideoTimeStamp, int64_t, Details(h)->videoTimeStamp)
NSED_VALUE(ModalityType, int, Details(h)->modalityType)
NSED_VALUE(SubjectType, int, SubjectOf(h)->subjectType)
NSED_VALUE(Rectangle, NRect, SubjectOf(h)->rectangle)
NSED_VALUE(FaceRectangle, NRect, SubjectOf(h)->faceRectangle)
NSED_VALUE(DetectionConfidence, float, SubjectOf(h)->detectionConfidence)
NSED_VALUE(FaceConfidence, uint8_t, (uint8_t)(SubjectOf(h)->subjectType == MOD_FACES ? SubjectOf(h)->detectionConfidence : 0))
NSED_VALUE(MaskConfidence, uint8_t, 0) // masks are not told by the frames
NSED_VALUE(ObjectColor, NObjectColorDetails, SubjectOf(h)->color)
NSED_VALUE(ObjectType, NObjectTypeDetails, SubjectOf(h)->objectType)
NSED_VALUE(ObjectDirection, NObjectDirectionDetails, Details(h)->direction)
NSED_VALUE(AttributesContainsDetails, int, Details(h)->attributes != nullptr)
NSED_OBJECT(Source, Details(h)->source)
NSED_OBJECT(Error, Details(h)->error)
NSED_OBJECT(OriginalImageEx, Details(h)->image)
NSED_OBJECT(VideoSample, Details(h)->sample)
NSED_OBJECT(Attributes, Details(h)->attributes)
NSED_OBJECT(TemplateEx, Details(h)->faceTemplate)
NSED_OBJECT(SubjectTemplate, Details(h)->subjectTemplate)
NSED_OBJECT(LicensePlateDetails, Details(h)->plates)
NSED_OBJECT(Face, SubjectOf(h)->face)
NSED_OBJECT(VehicleDetails, SubjectOf(h)->vehicleDetails)
NSED_OBJECT(ClothingDetails, SubjectOf(h)->clothingDetails)
NSED_OBJECT(AgeGroupDetails, SubjectOf(h)->ageGroupDetails)
NSED_OBJECT(MergedSubject, Details(h)->merged)
NSED_OBJECT(SplitFromSubject, Details(h)->splitFrom)
NSED_OBJECT(BestDetails, !Details(h)->subject ? nullptr : Details(h)->best ? Details(h)->best : Details(h))
NSED_LIST(BestMatchResult, bestMatches)
NSED_LIST(CurrentMatchResult, currentMatches)

N_API NResult NsedGetDetectedFaces(void * h, void ** parhValues, int * pCount)
{
	N_BEGIN
	NOutObjects(parhValues, pCount, Details(h)->faces);
	N_END
}

NSED_VALUE(TrackingDetailsHistoryCount, int, (int)Details(h)->history.size())
N_API NResult NsedGetTrackingDetailsHistory(void * h, int index, void ** phValue) { N_BEGIN OutAt(Details(h)->history, index, phValue); N_END }
N_API NResult NsedGetTrackingDetailsHistories(void * h, void ** parhValues, int * pCount) { N_BEGIN NOutObjects(parhValues, pCount, Details(h)->history); N_END }

// NTrackingDetails.

static NTrackingDetailsObj * Tracking(void * h) { return NArg<NTrackingDetailsObj>(h, NTrackingDetailsType()); }

#define TRACKING_VALUE(Name, T, expr) N_API NResult NTrackingDetailsGet##Name(void * h, T * pValue) { N_BEGIN *pValue = (expr); N_END }
#define TRACKING_LIST(Name, field) \
	N_API NResult NTrackingDetailsGet##Name##Count(void * h, int * pValue) { N_BEGIN *pValue = (int)Tracking(h)->field.size(); N_END } \
	N_API NResult NTrackingDetailsGet##Name(void * h, int index, void ** phValue) { N_BEGIN OutAt(Tracking(h)->field, index, phValue); N_END } \
	N_API NResult NTrackingDetailsGet##Name##s(void * h, void ** parhValues, int * pCount) { N_BEGIN NOutObjects(parhValues, pCount, Tracking(h)->field); N_END }

TRACKING_VALUE(TimeStamp, int64_t, Tracking(h)->timeStamp)
TRACKING_VALUE(FrameIndex, uint64_t, Tracking(h)->frameIndex)
TRACKING_VALUE(SubjectType, int, Tracking(h)->subjectType)
TRACKING_VALUE(Rectangle, NRect, Tracking(h)->rectangle)
TRACKING_VALUE(AttributesContainsDetails, int, Tracking(h)->attributes != nullptr)
TRACKING_LIST(MatchResult, matches)
TRACKING_LIST(LicensePlate, plates)

N_API NResult NTrackingDetailsGetAttributes(void * h, void ** phValue)
{
	N_BEGIN
	*phValue = NRef(Tracking(h)->attributes);
	N_END
}
