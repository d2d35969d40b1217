// Stand-in for the vendor's native surveillance engine: declarations shared by runtime.cpp (NSurveillance,
// its sources and the run over their frames) and events.cpp (event details and tracking details). Not the
// real library.
#pragma once
#include "surveillance.h"

enum { EV_IMAGE_CAPTURED = 1, EV_FACES_DETECTED = 2, EV_APPEARED = 3, EV_TRACK = 4, EV_DISAPPEARED = 5, EV_MERGED = 12, EV_SPLIT = 13, EV_ANY = -1 };
const int64_t FRAME_TICKS = 400000; // 40 ms in 100 ns ticks

// The same objects, each with one more reference.
inline std::vector<NObject *> Refs(const std::vector<NObject *> & items)
{
	for (NObject * o : items) NRef(o);
	return items;
}

N_DECLARE_TYPE(NSurveillanceEventDetails)
N_DECLARE_TYPE(NTrackingDetails)

// One entry of a subject's TrackingDetailsHistory: the subject in one frame.
struct NTrackingDetailsObj : NObject
{
	int64_t timeStamp = 0; // DateTime ticks
	uint64_t frameIndex = 0;
	int subjectType = 0;
	NRect rectangle{};
	NObject * attributes = nullptr;         // NLAttributes or null; counted
	std::vector<NObject *> plates, matches; // NLicensePlate, NsedMatchResult; counted
	NTrackingDetailsObj();
	~NTrackingDetailsObj();
};

// The details of one event: of a frame (ImageCaptured, FacesDetected: subject is null) or of a subject.
struct NSurveillanceEventDetailsObj : NObject
{
	int traceIndex = 0, modalityType = 0;
	uint64_t frameIndex = 0;
	int64_t timeStamp = 0, videoTimeStamp = 0; // DateTime ticks; ticks into the video
	NObjectDirectionDetails direction{};
	// All counted. best is null when this is the subject's best frame; merged, splitFrom and best point
	// only to details made earlier, so they make no cycles.
	NObject * source = nullptr, * image = nullptr, * sample = nullptr, * error = nullptr;
	NSurveillanceDetectionDetailsObj * subject = nullptr;
	NObject * attributes = nullptr, * faceTemplate = nullptr, * subjectTemplate = nullptr, * plates = nullptr;
	NSurveillanceEventDetailsObj * merged = nullptr, * splitFrom = nullptr, * best = nullptr;
	std::vector<NObject *> faces, history, bestMatches, currentMatches;
	NSurveillanceEventDetailsObj();
	~NSurveillanceEventDetailsObj();
	NSurveillanceEventDetailsObj * Copy(); // a new details object holding what this one holds
};
