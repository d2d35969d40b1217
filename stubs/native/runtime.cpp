// Stand-in for the vendor's native surveillance engine: NSurveillance with its sources, events and watch
// list, and NSurveillanceSource. Each started source plays its PPM video (or the one its camera names) on a
// thread of its own; every frame's `# subject` lines say what it holds, and the events, tracking, search
// areas and matches are computed from them. Not the real library.
#include "runtime.h"
#include <algorithm>
#include <chrono>
#include <cmath>
#include <thread>

N_DEFINE_TYPE(NSurveillance, NObjectType(), SURVEILLANCE_DETECTION_PROPERTIES,
	{"Matching.Threshold", NValue::Int(80)}, {"Matching.MaximalResultCount", NValue::Int(10)}, {"Matching.WithDetails", NValue::Bool(false)},
	{"Faces.WithDetailsOnly", NValue::Bool(false)}, {"MaskDetectionThreshold", NValue::Int(50)})
N_DEFINE_TYPE(NSurveillanceSource, NObjectType(), {"CheckSearchAreaByObjectCenter", NValue::Bool(false)})
N_DEFINE_TYPE(NSurveillanceEventType, NObjectType())
N_DEFINE_TYPE(NGpuIndex, NObjectType())
N_DEFINE_TYPE(NDetectorScaleCount, NObjectType())
N_DEFINE_TYPE(NSurveillanceEventCallback, NCallbackType())
N_DEFINE_TYPE(NSurveillanceCompositeEventCallback, NCallbackType())

typedef int (*EventProc)(void * hSurveillance, int eventType, void ** arhDetails, int count, void * pParam);
typedef int (*PlainProc)(void * hObject, void * pParam);
typedef int (*CollectionChangedProc)(void * hObject, int action, int index, void * hItem, void * pParam);

struct NSurveillanceSourceObj : NObject
{
	std::mutex lock;
	NCameraObj * camera = nullptr;     // counted
	NMediaReaderObj * video = nullptr; // counted
	NMediaFormatObj * format = nullptr; // set by SetCurrentFormat; counted
	NObject * error = nullptr;         // counted
	int modalities = MOD_ALL;
	NRectF roi{};
	std::vector<NSearchAreaObj *> areas; // counted
	std::vector<std::string> warnings;
	std::atomic<int> state{N_MEDIA_STATE_STOPPED};
	std::atomic<int64_t> position{0};
	std::atomic<bool> stopping{false};
	std::thread thread;
	NCallbackList capturingChanged;
	NSurveillanceSourceObj() : NObject(NSurveillanceSourceType()) {}
	~NSurveillanceSourceObj()
	{
		if (thread.joinable()) thread.get_id() == std::this_thread::get_id() ? thread.detach() : thread.join();
		for (NObject * o : {(NObject *)camera, (NObject *)video, (NObject *)format, error}) NUnref(o);
		for (NSearchAreaObj * a : areas) NUnref(a);
	}
};

struct NSurveillanceObj : NObject
{
	std::mutex lock;
	std::vector<NSurveillanceSourceObj *> sources; // counted
	std::vector<std::pair<std::string, std::vector<uint8_t>>> templates; // the watch list, in the order added
	bool running = false;
	std::atomic<int> lastTraceIndex{0};
	NCallbackList events, runningChanged, sourcesChanged;
	NSurveillanceObj() : NObject(NSurveillanceType()) {}
	~NSurveillanceObj();
};

static NSurveillanceObj * Surveillance(void * h) { return NArg<NSurveillanceObj>(h, NSurveillanceType()); }
static NSurveillanceSourceObj * Source(void * h) { return NArg<NSurveillanceSourceObj>(h, NSurveillanceSourceType()); }

// Callbacks are called with no lock held.

static void RaisePlain(NObject * sender, NCallbackList & list)
{
	for (NCallbackObj * cb : list.Snapshot(0))
	{
		((PlainProc)cb->fn)(sender, cb->param);
		NUnref(cb);
	}
}

static void RaiseSourcesChanged(NSurveillanceObj * s, int action, int index, NObject * item)
{
	for (NCallbackObj * cb : s->sourcesChanged.Snapshot(0))
	{
		((CollectionChangedProc)cb->fn)(s, action, index, item, cb->param);
		NUnref(cb);
	}
}

// Hands the details to the handlers of the event type and of Any, then drops the references it was given.
static void RaiseEvent(NSurveillanceObj * s, int type, std::vector<NSurveillanceEventDetailsObj *> details)
{
	if (details.empty()) return;
	for (NCallbackObj * cb : s->events.Snapshot(type))
	{
		((EventProc)cb->fn)(s, type, (void **)details.data(), (int)details.size(), cb->param);
		NUnref(cb);
	}
	for (auto * d : details) NUnref(d);
}

// Recomputes IsRunning and raises IsRunningChanged when it changed.
static void UpdateRunning(NSurveillanceObj * s)
{
	bool changed;
	{
		std::lock_guard<std::mutex> g(s->lock);
		bool any = false;
		for (auto * src : s->sources) any |= src->state == N_MEDIA_STATE_RUNNING;
		changed = any != s->running;
		s->running = any;
	}
	if (changed) RaisePlain(s, s->runningChanged);
}

// Search areas: a rectangle is kept when it (its centre, with byCenter) lies in some include area, when
// there is one (a non-empty region of interest is one more), and in no exclude area.
static bool Kept(NSurveillanceSourceObj * src, NRect r, bool byCenter)
{
	std::vector<NSearchAreaObj *> areas;
	NRectF roi;
	{
		std::lock_guard<std::mutex> g(src->lock);
		for (auto * a : src->areas) areas.push_back((NSearchAreaObj *)NRef(a));
		roi = src->roi;
	}
	float cx = r.x + r.width / 2.0f, cy = r.y + r.height / 2.0f;
	bool anyInclude = false, included = false, excluded = false;
	for (auto * a : areas)
	{
		bool in = byCenter ? a->Contains(cx, cy) : a->ContainsRect(r);
		if (a->areaType == AREA_INCLUDE) anyInclude = true, included |= in;
		else excluded |= in;
		NUnref(a);
	}
	if (roi.width > 0 && roi.height > 0)
	{
		anyInclude = true;
		float x0 = byCenter ? cx : r.x, y0 = byCenter ? cy : r.y, x1 = byCenter ? cx : r.x + r.width, y1 = byCenter ? cy : r.y + r.height;
		included |= x0 >= roi.x && y0 >= roi.y && x1 <= roi.x + roi.width && y1 <= roi.y + roi.height;
	}
	return !excluded && (!anyInclude || included);
}

// The frames a source plays: its video, or the one its camera names, read now. New reference or null.
static NMediaReaderObj * Reader(NSurveillanceSourceObj * src)
{
	std::lock_guard<std::mutex> g(src->lock);
	if (src->video) return (NMediaReaderObj *)NRef(src->video);
	return src->camera ? new NMediaReaderObj(src->camera->fileName) : nullptr;
}

// The run of one source.

struct Track
{
	int traceIndex = 0;
	NSurveillanceEventDetailsObj * last = nullptr, * best = nullptr; // counted
	NLicensePlateObj * bestPlate = nullptr;                          // counted
	std::vector<NObject *> history;                                  // counted
	std::vector<std::pair<std::string, int>> bestMatches;            // id, best score
	void Release()
	{
		for (NObject * o : {(NObject *)last, (NObject *)best, (NObject *)bestPlate}) NUnref(o);
		for (NObject * o : history) NUnref(o);
	}
};

static NObjectDirectionDetails Direction(NRect from, NRect to)
{
	NObjectDirectionDetails d{};
	double dx = (to.x + to.width / 2.0) - (from.x + from.width / 2.0), dy = (to.y + to.height / 2.0) - (from.y + from.height / 2.0);
	if (dx == 0 && dy == 0) return d;
	double bearing = std::atan2(dx, -dy) * 180 / M_PI; // 0 north, 90 east
	d.direction = 1 << ((int)std::lround((bearing + 360) / 45) % 8);
	for (int i = 0; i < 8; i++) d.confidences[i] = (float)std::max(0.0, 100 * std::cos((bearing - i * 45) * M_PI / 180));
	return d;
}

// Matches a face template against the watch list: scores at or above the threshold, best first, at most
// the maximal count.
static std::vector<NObject *> Match(NSurveillanceObj * s, const std::vector<uint8_t> & t)
{
	std::vector<std::pair<std::string, int>> scores;
	{
		std::lock_guard<std::mutex> g(s->lock);
		for (auto & e : s->templates) scores.push_back({e.first, MatchScore(t, e.second)});
	}
	int threshold = (int)NGetProp(s, "Matching.Threshold").AsInt(), max = (int)NGetProp(s, "Matching.MaximalResultCount").AsInt();
	bool withDetails = NGetProp(s, "Matching.WithDetails").AsInt() != 0;
	std::stable_sort(scores.begin(), scores.end(), [](auto & a, auto & b) { return a.second > b.second; });
	std::vector<NObject *> r;
	for (auto & sc : scores)
		if (sc.second >= threshold && (int)r.size() < max)
		{
			NObject * details = withDetails ? new NMatchingDetailsObj(sc.second) : nullptr;
			r.push_back(new NsedMatchResultObj(sc.first, sc.second, details));
			NUnref(details);
		}
	return r;
}

static NSurveillanceEventDetailsObj * NewDetails(NSurveillanceObj * s, NSurveillanceSourceObj * src, int modalities, uint64_t frame, int64_t start, NObject * image, NObject * sample, const std::vector<NObject *> & faces)
{
	NSurveillanceEventDetailsObj * d = new NSurveillanceEventDetailsObj();
	NSetOwner(d, s);
	d->source = NRef(src);
	d->modalityType = modalities;
	d->frameIndex = frame;
	d->videoTimeStamp = (int64_t)frame * FRAME_TICKS;
	d->timeStamp = start + d->videoTimeStamp;
	d->image = NRef(image);
	d->sample = NRef(sample);
	d->faces = Refs(faces);
	return d;
}

// The details of a subject's disappearance in a frame: its last details, at that frame, with no move, no
// current matches and no current plate. Ends the track.
static NSurveillanceEventDetailsObj * Gone(Track & t, uint64_t frame, int64_t start, NObject * image, NObject * sample)
{
	NSurveillanceEventDetailsObj * d = t.last->Copy();
	d->frameIndex = frame;
	d->videoTimeStamp = (int64_t)frame * FRAME_TICKS;
	d->timeStamp = start + d->videoTimeStamp;
	d->direction = {};
	for (NObject * o : d->currentMatches) NUnref(o);
	d->currentMatches.clear();
	if (d->plates)
	{
		NLicensePlateDetailsObj * plates = new NLicensePlateDetailsObj(); // its best plate; none current
		plates->best.push_back((NLicensePlateObj *)NRef(t.bestPlate));
		NUnref(d->plates);
		d->plates = plates;
	}
	NUnref(d->image), NUnref(d->sample);
	d->image = NRef(image), d->sample = NRef(sample);
	t.Release();
	return d;
}

static void Run(NSurveillanceObj * s, NSurveillanceSourceObj * src)
{
	using namespace std::chrono;
	int64_t start = duration_cast<microseconds>(system_clock::now().time_since_epoch()).count() * 10 + 621355968000000000LL; // DateTime ticks
	int modalities = (int)NGetProp(s, "ModalityType").AsInt() & src->modalities;
	std::map<std::string, Track> tracks;
	NMediaReaderObj * reader = nullptr;
	std::string error;
	try { reader = Reader(src); }
	catch (const std::exception & e) { error = e.what(); }
	size_t count = reader ? reader->frames.size() : 0;
	if (reader && !reader->error.empty()) error = reader->error;
	size_t i = 0;
	for (; i < count && !src->stopping; i++)
	{
		NImageObj * img = reader->frames[i];
		std::vector<std::string> warnings;
		std::vector<NSurveillanceDetectionDetailsObj *> found = DetectSubjects(s, img, modalities, i, &warnings), subjects;
		bool byCenter = NGetProp(src, "CheckSearchAreaByObjectCenter").AsInt() != 0;
		for (auto * det : found)
			if (Kept(src, det->rectangle, byCenter)) subjects.push_back(det);
			else NUnref(det);
		{
			std::lock_guard<std::mutex> g(src->lock);
			for (auto & w : warnings)
				if (std::find(src->warnings.begin(), src->warnings.end(), w) == src->warnings.end()) src->warnings.push_back(w);
		}
		NObject * sample = new NVideoSampleObj(img, (int64_t)i * FRAME_TICKS, FRAME_TICKS);
		std::vector<NObject *> faces;
		for (auto * det : subjects)
			if (det->subjectType == MOD_FACES) faces.push_back(new NLAttributesObj(det->rectangle));
		NSurveillanceEventDetailsObj * frame = NewDetails(s, src, modalities, i, start, img, sample, faces);
		RaiseEvent(s, EV_IMAGE_CAPTURED, {(NSurveillanceEventDetailsObj *)NRef(frame)});
		if (!faces.empty()) RaiseEvent(s, EV_FACES_DETECTED, {(NSurveillanceEventDetailsObj *)NRef(frame)});
		NUnref(frame);

		std::map<int, std::vector<NSurveillanceEventDetailsObj *>> events;
		std::map<std::string, NSurveillanceEventDetailsObj *> seen;
		for (auto * det : subjects)
		{
			const Subject & sub = det->subject;
			if (seen.count(sub.label)) continue; // a label is one subject
			Track & t = tracks[sub.label];
			bool first = t.traceIndex == 0;
			if (first) t.traceIndex = ++s->lastTraceIndex;
			NSurveillanceEventDetailsObj * d = NewDetails(s, src, modalities, i, start, img, sample, faces);
			d->traceIndex = t.traceIndex;
			d->subject = (NSurveillanceDetectionDetailsObj *)NRef(det);
			if (!first) d->direction = Direction(t.last->subject->rectangle, det->rectangle);
			if (det->subjectType == MOD_FACES)
			{
				d->attributes = new NLAttributesObj(det->rectangle);
				NLTemplateObj * tmpl = new NLTemplateObj(FaceTemplate(img, det->rectangle));
				d->faceTemplate = tmpl;
				d->currentMatches = Match(s, tmpl->data);
				for (NObject * o : d->currentMatches)
				{
					auto * m = (NsedMatchResultObj *)o;
					auto it = std::find_if(t.bestMatches.begin(), t.bestMatches.end(), [&](auto & b) { return b.first == m->id; });
					if (it == t.bestMatches.end()) t.bestMatches.push_back({m->id, m->score});
					else it->second = std::max(it->second, m->score);
				}
				std::stable_sort(t.bestMatches.begin(), t.bestMatches.end(), [](auto & a, auto & b) { return a.second > b.second; });
				for (auto & b : t.bestMatches) d->bestMatches.push_back(new NsedMatchResultObj(b.first, b.second, nullptr));
			}
			NLicensePlateDetailsObj * current = (NLicensePlateDetailsObj *)det->plateDetails;
			if (current)
				for (auto * p : current->current)
					if (!t.bestPlate || p->ocrConfidence > t.bestPlate->ocrConfidence)
					{
						NUnref(t.bestPlate);
						t.bestPlate = (NLicensePlateObj *)NRef(p);
					}
			if (t.bestPlate)
			{
				NLicensePlateDetailsObj * plates = new NLicensePlateDetailsObj();
				plates->best.push_back((NLicensePlateObj *)NRef(t.bestPlate));
				if (current)
					for (auto * p : current->current) plates->current.push_back((NLicensePlateObj *)NRef(p));
				d->plates = plates;
			}
			NTrackingDetailsObj * h = new NTrackingDetailsObj();
			h->timeStamp = d->timeStamp;
			h->frameIndex = i;
			h->subjectType = det->subjectType;
			h->rectangle = det->rectangle;
			h->attributes = NRef(d->attributes);
			if (current)
				for (auto * p : current->current) h->plates.push_back(NRef(p));
			h->matches = Refs(d->currentMatches);
			t.history.push_back(h);
			d->history = Refs(t.history);
			if (!t.best || det->detectionConfidence > t.best->subject->detectionConfidence)
			{
				NUnref(t.best);
				t.best = (NSurveillanceEventDetailsObj *)NRef(d);
			}
			else d->best = (NSurveillanceEventDetailsObj *)NRef(t.best);
			d->subjectTemplate = NRef(t.best->faceTemplate);
			int type = first ? EV_APPEARED : EV_TRACK;
			for (auto & k : {std::make_pair("merge", EV_MERGED), std::make_pair("split", EV_SPLIT)})
			{
				if (!sub.keys.count(k.first)) continue;
				type = k.second;
				auto other = tracks.find(sub.Key(k.first)); // its details of the frame before: made earlier, so no cycle
				NSurveillanceEventDetailsObj * o = other == tracks.end() || other->first == sub.label ? nullptr : other->second.last;
				(k.second == EV_MERGED ? d->merged : d->splitFrom) = (NSurveillanceEventDetailsObj *)NRef(o);
			}
			seen[sub.label] = d;
			events[type].push_back((NSurveillanceEventDetailsObj *)NRef(d));
		}
		for (auto it = tracks.begin(); it != tracks.end();)
		{
			if (!seen.count(it->first))
			{
				events[EV_DISAPPEARED].push_back(Gone(it->second, i, start, img, sample)); // the first frame without it
				it = tracks.erase(it);
			}
			else
			{
				NUnref(it->second.last);
				it->second.last = seen[it->first];
				++it;
			}
		}
		for (auto * det : subjects) NUnref(det);
		for (NObject * f : faces) NUnref(f);
		NUnref(sample);
		for (int type : {EV_APPEARED, EV_SPLIT, EV_MERGED, EV_TRACK, EV_DISAPPEARED}) RaiseEvent(s, type, events[type]);
		src->position = (int64_t)(i + 1) * FRAME_TICKS;
	}
	if (i == count && !error.empty())
	{
		NObject * e = NErrorNew(N_E_IO, error);
		{
			std::lock_guard<std::mutex> g(src->lock);
			NUnref(src->error);
			src->error = NRef(e);
		}
		NSurveillanceEventDetailsObj * frame = NewDetails(s, src, modalities, i, start, nullptr, nullptr, {});
		frame->error = e;
		RaiseEvent(s, EV_IMAGE_CAPTURED, {frame});
	}
	std::vector<NSurveillanceEventDetailsObj *> gone;
	for (auto & t : tracks) gone.push_back(Gone(t.second, i, start, nullptr, nullptr)); // the source ended
	RaiseEvent(s, EV_DISAPPEARED, gone);
	NUnref(reader);
	src->state = N_MEDIA_STATE_STOPPED;
	RaisePlain(src, src->capturingChanged);
	UpdateRunning(s);
	NUnref(src);
	NUnref(s);
}

// Waits for a source's thread, unless this is that thread.
static void Join(NSurveillanceSourceObj * src)
{
	if (!src->thread.joinable()) return;
	if (src->thread.get_id() == std::this_thread::get_id()) src->thread.detach();
	else src->thread.join();
}

static void StartSources(NSurveillanceObj * s, const std::vector<NSurveillanceSourceObj *> & sources)
{
	std::vector<NSurveillanceSourceObj *> started;
	for (auto * src : sources)
	{
		if (src->state == N_MEDIA_STATE_RUNNING) continue;
		Join(src);
		{
			std::lock_guard<std::mutex> g(src->lock);
			NUnref(src->error);
			src->error = nullptr;
			src->warnings.clear();
		}
		src->stopping = false;
		src->position = 0;
		src->state = N_MEDIA_STATE_RUNNING;
		started.push_back(src);
	}
	for (auto * src : started) RaisePlain(src, src->capturingChanged);
	UpdateRunning(s);
	for (auto * src : started)
	{
		NRef(s), NRef(src);
		src->thread = std::thread(Run, s, src);
	}
}

static void StopSources(const std::vector<NSurveillanceSourceObj *> & sources)
{
	for (auto * src : sources) src->stopping = true;
	for (auto * src : sources) Join(src);
}

NSurveillanceObj::~NSurveillanceObj()
{
	StopSources(sources);
	for (auto * src : sources)
	{
		NSetOwner(src, nullptr);
		NUnref(src);
	}
}

// The sources, as new references; with hSource, only that one, which must be one of them.
static std::vector<NSurveillanceSourceObj *> Sources(NSurveillanceObj * s, void * hSource = nullptr, bool all = true)
{
	NSurveillanceSourceObj * one = all ? nullptr : Source(hSource);
	std::lock_guard<std::mutex> g(s->lock);
	if (one && std::find(s->sources.begin(), s->sources.end(), one) == s->sources.end()) NThrow(N_E_ARGUMENT, "The source is not one of this surveillance's sources");
	std::vector<NSurveillanceSourceObj *> r = one ? std::vector<NSurveillanceSourceObj *>{one} : s->sources;
	for (auto * src : r) NRef(src);
	return r;
}

static void Release(std::vector<NSurveillanceSourceObj *> & items)
{
	for (auto * o : items) NUnref(o);
}

static void Start(void * h, void * hSource, bool all)
{
	NSurveillanceObj * s = Surveillance(h);
	auto sources = Sources(s, hSource, all);
	if (sources.empty())
	{
		Release(sources);
		NThrow(N_E_INVALID_OPERATION, "The surveillance has no source to start");
	}
	StartSources(s, sources);
	Release(sources);
}

static void Stop(void * h, void * hSource, bool all)
{
	auto sources = Sources(Surveillance(h), hSource, all);
	StopSources(sources);
	Release(sources);
}

// NSurveillance.

N_API NResult NSurveillanceCreate(void ** phSurveillance)
{
	N_BEGIN
	*phSurveillance = new NSurveillanceObj();
	N_END
}

N_API NResult NSurveillanceStart(void * h) { N_BEGIN Start(h, nullptr, true); N_END }
N_API NResult NSurveillanceStop(void * h) { N_BEGIN Stop(h, nullptr, true); N_END }
N_API NResult NSurveillanceStartSource(void * h, void * hSource) { N_BEGIN Start(h, hSource, false); N_END }
N_API NResult NSurveillanceStopSource(void * h, void * hSource) { N_BEGIN Stop(h, hSource, false); N_END }

#define ASYNC(call) N_BEGIN Surveillance(h); *phAsyncOperation = NAsyncRun([&](NObject **) { call; return N_OK; }); N_END
N_API NResult NSurveillanceStartAsync(void * h, void ** phAsyncOperation) { ASYNC(Start(h, nullptr, true)) }
N_API NResult NSurveillanceStopAsync(void * h, void ** phAsyncOperation) { ASYNC(Stop(h, nullptr, true)) }
N_API NResult NSurveillanceStartSourceAsync(void * h, void * hSource, void ** phAsyncOperation) { ASYNC(Start(h, hSource, false)) }
N_API NResult NSurveillanceStopSourceAsync(void * h, void * hSource, void ** phAsyncOperation) { ASYNC(Stop(h, hSource, false)) }

N_API NResult NSurveillanceIsRunning(void * h, int * pValue)
{
	N_BEGIN
	NSurveillanceObj * s = Surveillance(h);
	std::lock_guard<std::mutex> g(s->lock);
	*pValue = s->running;
	N_END
}

N_API NResult NSurveillanceAddIsRunningChanged(void * h, void * hCallback) { N_BEGIN Surveillance(h)->runningChanged.Add(hCallback); N_END }
N_API NResult NSurveillanceRemoveIsRunningChanged(void * h, void * hCallback) { N_BEGIN Surveillance(h)->runningChanged.Remove(hCallback); N_END }
N_API NResult NSurveillanceAddEventEx(void * h, int eventType, void * hCallback) { N_BEGIN Surveillance(h)->events.Add(hCallback, eventType); N_END }
N_API NResult NSurveillanceRemoveEventEx(void * h, int eventType, void * hCallback) { N_BEGIN Surveillance(h)->events.Remove(hCallback, eventType); N_END }

N_API NResult NSurveillanceGetDeviceManager(void * h, void ** phValue)
{
	N_BEGIN
	Surveillance(h);
	*phValue = new NDeviceManagerObj();
	N_END
}

// Sources.

N_API NResult NSurveillanceGetSourceCount(void * h, int * pValue)
{
	N_BEGIN
	NSurveillanceObj * s = Surveillance(h);
	std::lock_guard<std::mutex> g(s->lock);
	*pValue = (int)s->sources.size();
	N_END
}

N_API NResult NSurveillanceGetSource(void * h, int index, void ** phValue)
{
	N_BEGIN
	NSurveillanceObj * s = Surveillance(h);
	std::lock_guard<std::mutex> g(s->lock);
	if (index < 0 || index >= (int)s->sources.size()) NThrow(N_E_INDEX_OUT_OF_RANGE, "Source index is out of range");
	NOutObject(phValue, s->sources[index]);
	N_END
}

N_API NResult NSurveillanceGetSources(void * h, void ** parhValues, int * pCount)
{
	N_BEGIN
	NSurveillanceObj * s = Surveillance(h);
	std::lock_guard<std::mutex> g(s->lock);
	NOutObjects(parhValues, pCount, std::vector<NObject *>(s->sources.begin(), s->sources.end()));
	N_END
}

N_API NResult NSurveillanceAddSource(void * h, void * hValue, int * pIndex)
{
	N_BEGIN
	NSurveillanceObj * s = Surveillance(h);
	NSurveillanceSourceObj * src = Source(hValue);
	{
		std::lock_guard<std::mutex> g(s->lock);
		s->sources.push_back((NSurveillanceSourceObj *)NRef(src));
		*pIndex = (int)s->sources.size() - 1;
	}
	NSetOwner(src, s);
	RaiseSourcesChanged(s, 0, *pIndex, src);
	N_END
}

N_API NResult NSurveillanceRemoveSourceAt(void * h, int index)
{
	N_BEGIN
	NSurveillanceObj * s = Surveillance(h);
	NSurveillanceSourceObj * src;
	{
		std::lock_guard<std::mutex> g(s->lock);
		if (index < 0 || index >= (int)s->sources.size()) NThrow(N_E_INDEX_OUT_OF_RANGE, "Source index is out of range");
		src = s->sources[index];
		s->sources.erase(s->sources.begin() + index);
	}
	StopSources({src});
	NSetOwner(src, nullptr);
	RaiseSourcesChanged(s, 1, index, src);
	NUnref(src);
	N_END
}

N_API NResult NSurveillanceClearSources(void * h)
{
	N_BEGIN
	NSurveillanceObj * s = Surveillance(h);
	std::vector<NSurveillanceSourceObj *> old;
	{
		std::lock_guard<std::mutex> g(s->lock);
		old.swap(s->sources);
	}
	StopSources(old);
	for (auto * src : old) NSetOwner(src, nullptr);
	RaiseSourcesChanged(s, 4, -1, nullptr);
	Release(old);
	N_END
}

N_API NResult NSurveillanceAddSourceCollectionChanged(void * h, void * hCallback) { N_BEGIN Surveillance(h)->sourcesChanged.Add(hCallback); N_END }
N_API NResult NSurveillanceRemoveSourceCollectionChanged(void * h, void * hCallback) { N_BEGIN Surveillance(h)->sourcesChanged.Remove(hCallback); N_END }

// Watch list.

N_API NResult NSurveillanceAddTemplateN(void * h, void * hTemplateId, void * hTemplate)
{
	N_BEGIN
	NSurveillanceObj * s = Surveillance(h);
	std::string id = NStringValue(hTemplateId);
	NBufferObj * b = NArg<NBufferObj>(hTemplate, NBufferType());
	if (id.empty()) NThrow(N_E_ARGUMENT_NULL, "Template id is empty");
	std::lock_guard<std::mutex> g(s->lock);
	for (auto & t : s->templates)
		if (t.first == id) NThrow(N_E_ARGUMENT, "Template id '" + id + "' is already in the watch list");
	s->templates.push_back({id, b->data});
	N_END
}

N_API NResult NSurveillanceRemoveTemplateN(void * h, void * hTemplateId)
{
	N_BEGIN
	NSurveillanceObj * s = Surveillance(h);
	std::string id = NStringValue(hTemplateId);
	std::lock_guard<std::mutex> g(s->lock);
	auto it = std::find_if(s->templates.begin(), s->templates.end(), [&](auto & t) { return t.first == id; });
	if (it == s->templates.end()) NThrow(N_E_ARGUMENT, "Template id '" + id + "' is not in the watch list");
	s->templates.erase(it);
	N_END
}

N_API NResult NSurveillanceRemoveAllTemplates(void * h)
{
	N_BEGIN
	NSurveillanceObj * s = Surveillance(h);
	std::lock_guard<std::mutex> g(s->lock);
	s->templates.clear();
	N_END
}

// Called first with no array to learn the count, then with an array that long to fill; returns the count.
N_API NResult NSurveillanceGetTemplateIdsN(void * h, void ** arhTemplateIds, int length)
{
	N_BEGIN
	NSurveillanceObj * s = Surveillance(h);
	std::lock_guard<std::mutex> g(s->lock);
	int count = arhTemplateIds ? std::min(length, (int)s->templates.size()) : (int)s->templates.size();
	for (int i = 0; arhTemplateIds && i < count; i++) arhTemplateIds[i] = NStringNew(s->templates[i].first);
	return count;
	N_END
}

// NSurveillanceSource.

static void SetMedia(NSurveillanceSourceObj * src, NCameraObj * camera, NMediaReaderObj * video)
{
	if (src->state == N_MEDIA_STATE_RUNNING) NThrow(N_E_INVALID_OPERATION, "The source is running");
	std::lock_guard<std::mutex> g(src->lock);
	for (NObject * o : {(NObject *)src->camera, (NObject *)src->video, (NObject *)src->format}) NUnref(o);
	src->camera = (NCameraObj *)NRef(camera);
	src->video = (NMediaReaderObj *)NRef(video);
	src->format = nullptr;
}

N_API NResult NSurveillanceSourceCreate(void ** phSource)
{
	N_BEGIN
	*phSource = new NSurveillanceSourceObj();
	N_END
}

N_API NResult NSurveillanceSourceCreateFromCameraEx(void * hCamera, int modalities, void ** phSource)
{
	N_BEGIN
	NCameraObj * camera = NArg<NCameraObj>(hCamera, NCameraType());
	NSurveillanceSourceObj * src = new NSurveillanceSourceObj();
	src->camera = (NCameraObj *)NRef(camera);
	src->modalities = modalities;
	*phSource = src;
	N_END
}

N_API NResult NSurveillanceSourceCreateFromMediaReaderEx(void * hMediaReader, int modalities, void ** phSource)
{
	N_BEGIN
	NMediaReaderObj * video = NArg<NMediaReaderObj>(hMediaReader, NMediaReaderType());
	NSurveillanceSourceObj * src = new NSurveillanceSourceObj();
	src->video = (NMediaReaderObj *)NRef(video);
	src->modalities = modalities;
	*phSource = src;
	N_END
}

#define SOURCE_GET(Name, T, expr) N_API NResult NSurveillanceSourceGet##Name(void * h, T * pValue) \
	{ N_BEGIN NSurveillanceSourceObj * src = Source(h); std::lock_guard<std::mutex> g(src->lock); *pValue = (expr); N_END }

SOURCE_GET(Camera, void *, NRef(src->camera))
SOURCE_GET(Video, void *, NRef(src->video))
SOURCE_GET(Error, void *, NRef(src->error))
SOURCE_GET(Type, int, src->camera ? 1 : src->video ? 2 : -1)
SOURCE_GET(ModalityType, int, src->modalities)
SOURCE_GET(State, int, src->state)
SOURCE_GET(Length, int64_t, src->video ? (int64_t)src->video->frames.size() * FRAME_TICKS : 0) // a camera has no length
SOURCE_GET(Position, int64_t, src->position)
SOURCE_GET(RegionOfInterest, NRectF, src->roi)
SOURCE_GET(SearchAreaCount, int, (int)src->areas.size())

N_API NResult NSurveillanceSourceSetCamera(void * h, void * hCamera) { N_BEGIN SetMedia(Source(h), NArgOrNull<NCameraObj>(hCamera, NCameraType()), nullptr); N_END }
N_API NResult NSurveillanceSourceSetVideo(void * h, void * hVideo) { N_BEGIN SetMedia(Source(h), nullptr, NArgOrNull<NMediaReaderObj>(hVideo, NMediaReaderType())); N_END }

N_API NResult NSurveillanceSourceSetModalityType(void * h, int value)
{
	N_BEGIN
	NSurveillanceSourceObj * src = Source(h);
	std::lock_guard<std::mutex> g(src->lock);
	src->modalities = value;
	N_END
}

N_API NResult NSurveillanceSourceSetRegionOfInterest(void * h, const NRectF * pValue)
{
	N_BEGIN
	NSurveillanceSourceObj * src = Source(h);
	std::lock_guard<std::mutex> g(src->lock);
	src->roi = *pValue;
	N_END
}

N_API NResult NSurveillanceSourceGetWarning(void * h, void ** phValue)
{
	N_BEGIN
	NSurveillanceSourceObj * src = Source(h);
	std::lock_guard<std::mutex> g(src->lock);
	std::string text;
	for (auto & w : src->warnings) text += (text.empty() ? "" : "\n") + w;
	*phValue = text.empty() ? nullptr : NStringNew(text);
	N_END
}

N_API NResult NSurveillanceSourceAddIsCapturingChanged(void * h, void * hCallback) { N_BEGIN Source(h)->capturingChanged.Add(hCallback); N_END }
N_API NResult NSurveillanceSourceRemoveIsCapturingChanged(void * h, void * hCallback) { N_BEGIN Source(h)->capturingChanged.Remove(hCallback); N_END }

// Formats: the one format of the video's frames.
static std::vector<NObject *> Formats(NSurveillanceSourceObj * src)
{
	NMediaReaderObj * reader = Reader(src);
	std::vector<NObject *> r;
	if (reader && !reader->frames.empty()) r.push_back(new NMediaFormatObj(reader->frames[0]->width, reader->frames[0]->height));
	NUnref(reader);
	return r;
}

N_API NResult NSurveillanceSourceGetFormats(void * h, void ** parhValues, int * pCount)
{
	N_BEGIN
	std::vector<NObject *> formats = Formats(Source(h));
	NOutObjects(parhValues, pCount, formats);
	for (NObject * f : formats) NUnref(f);
	N_END
}

N_API NResult NSurveillanceSourceGetCurrentFormat(void * h, void ** phValue)
{
	N_BEGIN
	NSurveillanceSourceObj * src = Source(h);
	{
		std::lock_guard<std::mutex> g(src->lock);
		*phValue = NRef(src->format);
	}
	if (*phValue) return N_OK;
	std::vector<NObject *> formats = Formats(src);
	*phValue = formats.empty() ? nullptr : formats[0];
	N_END
}

N_API NResult NSurveillanceSourceSetCurrentFormat(void * h, void * hValue)
{
	N_BEGIN
	NSurveillanceSourceObj * src = Source(h);
	NMediaFormatObj * f = NArgOrNull<NMediaFormatObj>(hValue, NMediaFormatType());
	std::vector<NObject *> formats = Formats(src);
	bool known = !f || (!formats.empty() && ((NMediaFormatObj *)formats[0])->width == f->width && ((NMediaFormatObj *)formats[0])->height == f->height);
	for (NObject * o : formats) NUnref(o);
	if (!known) NThrow(N_E_ARGUMENT, "The format is not one of the source's formats");
	std::lock_guard<std::mutex> g(src->lock);
	NUnref(src->format);
	src->format = (NMediaFormatObj *)NRef(f);
	N_END
}

// w x h bytes: 255 where a subject (a pixel) would be kept, 0 elsewhere.
N_API NResult NSurveillanceSourceGetSearchAreaMask(void * h, int width, int height, void ** phValue)
{
	N_BEGIN
	NSurveillanceSourceObj * src = Source(h);
	if (width <= 0 || height <= 0) NThrow(N_E_ARGUMENT, "Mask size must be positive");
	std::vector<uint8_t> mask((size_t)width * height);
	for (int y = 0; y < height; y++)
		for (int x = 0; x < width; x++) mask[(size_t)y * width + x] = Kept(src, {x, y, 1, 1}, true) ? 255 : 0;
	*phValue = new NBufferObj(std::move(mask));
	N_END
}

N_API NResult NSurveillanceSourceGetSearchArea(void * h, int index, void ** phValue)
{
	N_BEGIN
	NSurveillanceSourceObj * src = Source(h);
	std::lock_guard<std::mutex> g(src->lock);
	if (index < 0 || index >= (int)src->areas.size()) NThrow(N_E_INDEX_OUT_OF_RANGE, "Search area index is out of range");
	NOutObject(phValue, src->areas[index]);
	N_END
}

N_API NResult NSurveillanceSourceGetSearchAreas(void * h, void ** parhValues, int * pCount)
{
	N_BEGIN
	NSurveillanceSourceObj * src = Source(h);
	std::lock_guard<std::mutex> g(src->lock);
	NOutObjects(parhValues, pCount, std::vector<NObject *>(src->areas.begin(), src->areas.end()));
	N_END
}

N_API NResult NSurveillanceSourceAddSearchArea(void * h, void * hValue, int * pIndex)
{
	N_BEGIN
	NSurveillanceSourceObj * src = Source(h);
	NSearchAreaObj * a = NArg<NSearchAreaObj>(hValue, NSearchAreaType());
	std::lock_guard<std::mutex> g(src->lock);
	src->areas.push_back((NSearchAreaObj *)NRef(a));
	*pIndex = (int)src->areas.size() - 1;
	N_END
}

N_API NResult NSurveillanceSourceRemoveSearchAreaAt(void * h, int index)
{
	N_BEGIN
	NSurveillanceSourceObj * src = Source(h);
	std::lock_guard<std::mutex> g(src->lock);
	if (index < 0 || index >= (int)src->areas.size()) NThrow(N_E_INDEX_OUT_OF_RANGE, "Search area index is out of range");
	NUnref(src->areas[index]);
	src->areas.erase(src->areas.begin() + index);
	N_END
}

N_API NResult NSurveillanceSourceClearSearchAreas(void * h)
{
	N_BEGIN
	NSurveillanceSourceObj * src = Source(h);
	std::lock_guard<std::mutex> g(src->lock);
	for (auto * a : src->areas) NUnref(a);
	src->areas.clear();
	N_END
}
