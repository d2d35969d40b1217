// Stand-in for the vendor's native surveillance engine: search areas (rectangles and polygons that
// include or exclude parts of a frame) and watch-list match results. Not the real library.
#include "surveillance.h"

N_DEFINE_TYPE(NSearchAreaType, NObjectType())
N_DEFINE_TYPE(NSearchArea, NObjectType())
N_DEFINE_TYPE(NRectangleSearchArea, NSearchAreaType())
N_DEFINE_TYPE(NPolygonSearchArea, NSearchAreaType())

NSearchAreaObj::NSearchAreaObj(NType * t) : NObject(t) {}

bool NSearchAreaObj::Contains(float x, float y)
{
	std::lock_guard<std::mutex> g(lock);
	if (type == NRectangleSearchAreaType())
		return x >= rect.x && y >= rect.y && x <= rect.x + rect.width && y <= rect.y + rect.height;
	bool inside = false; // even-odd rule
	for (size_t i = 0, j = points.size() - 1; i < points.size(); j = i++)
		if ((points[i].y > y) != (points[j].y > y) &&
			x < (points[j].x - points[i].x) * (y - points[i].y) / (points[j].y - points[i].y) + points[i].x)
			inside = !inside;
	return inside;
}

bool NSearchAreaObj::ContainsRect(NRect r)
{
	float x0 = r.x, y0 = r.y, x1 = r.x + r.width, y1 = r.y + r.height;
	return Contains(x0, y0) && Contains(x1, y0) && Contains(x0, y1) && Contains(x1, y1);
}

static NSearchAreaObj * Area(void * h) { return NArg<NSearchAreaObj>(h, NSearchAreaType()); }
static NSearchAreaObj * Rectangle(void * h) { return NArg<NSearchAreaObj>(h, NRectangleSearchAreaType()); }
static NSearchAreaObj * Polygon(void * h) { return NArg<NSearchAreaObj>(h, NPolygonSearchAreaType()); }

N_API NResult NSearchAreaGetType(void * hArea, int * pValue)
{
	N_BEGIN
	*pValue = Area(hArea)->areaType;
	N_END
}

N_API NResult NSearchAreaSetType(void * hArea, int value)
{
	N_BEGIN
	if (value != AREA_INCLUDE && value != AREA_EXCLUDE)
		NThrow(N_E_ARGUMENT, "Search area type " + std::to_string(value) + " is neither Include nor Exclude");
	Area(hArea)->areaType = value;
	N_END
}

N_API NResult NRectangleSearchAreaCreate(void ** phValue)
{
	N_BEGIN
	*phValue = new NSearchAreaObj(NRectangleSearchAreaType());
	N_END
}

N_API NResult NRectangleSearchAreaGetRectangle(void * hArea, NRectF * pValue)
{
	N_BEGIN
	NSearchAreaObj * a = Rectangle(hArea);
	std::lock_guard<std::mutex> g(a->lock);
	*pValue = a->rect;
	N_END
}

N_API NResult NRectangleSearchAreaSetRectangle(void * hArea, const NRectF * pValue)
{
	N_BEGIN
	NSearchAreaObj * a = Rectangle(hArea);
	std::lock_guard<std::mutex> g(a->lock);
	a->rect = *pValue;
	N_END
}

N_API NResult NPolygonSearchAreaCreate(void ** phValue)
{
	N_BEGIN
	*phValue = new NSearchAreaObj(NPolygonSearchAreaType());
	N_END
}

static NSearchAreaObj * PolygonAt(void * hArea, int index)
{
	NSearchAreaObj * a = Polygon(hArea);
	std::lock_guard<std::mutex> g(a->lock);
	if (index < 0 || index >= (int)a->points.size()) NThrow(N_E_INDEX_OUT_OF_RANGE, "Point index is out of range");
	return a;
}

N_API NResult NPolygonSearchAreaGetPointCount(void * hArea, int * pValue)
{
	N_BEGIN
	NSearchAreaObj * a = Polygon(hArea);
	std::lock_guard<std::mutex> g(a->lock);
	*pValue = (int)a->points.size();
	N_END
}

N_API NResult NPolygonSearchAreaGetPoints(void * hArea, NPointF ** parValues, int * pCount)
{
	N_BEGIN
	NSearchAreaObj * a = Polygon(hArea);
	std::lock_guard<std::mutex> g(a->lock);
	NOutArray(parValues, pCount, a->points);
	N_END
}

N_API NResult NPolygonSearchAreaGetPoint(void * hArea, int index, NPointF * pValue)
{
	N_BEGIN
	NSearchAreaObj * a = PolygonAt(hArea, index);
	std::lock_guard<std::mutex> g(a->lock);
	*pValue = a->points[index];
	N_END
}

N_API NResult NPolygonSearchAreaAddPoint(void * hArea, const NPointF * pValue, int * pIndex)
{
	N_BEGIN
	NSearchAreaObj * a = Polygon(hArea);
	std::lock_guard<std::mutex> g(a->lock);
	a->points.push_back(*pValue);
	*pIndex = (int)a->points.size() - 1;
	N_END
}

N_API NResult NPolygonSearchAreaRemovePointAt(void * hArea, int index)
{
	N_BEGIN
	NSearchAreaObj * a = PolygonAt(hArea, index);
	std::lock_guard<std::mutex> g(a->lock);
	a->points.erase(a->points.begin() + index);
	N_END
}

N_API NResult NPolygonSearchAreaClearPoints(void * hArea)
{
	N_BEGIN
	NSearchAreaObj * a = Polygon(hArea);
	std::lock_guard<std::mutex> g(a->lock);
	a->points.clear();
	N_END
}

N_DEFINE_TYPE(NsedMatchResult, NObjectType())

NsedMatchResultObj::NsedMatchResultObj(const std::string & i, int s, NObject * d)
	: NObject(NsedMatchResultType()), id(i), score(s), details(NRef(d)) {}
NsedMatchResultObj::~NsedMatchResultObj() { NUnref(details); }

N_API NResult NsedMatchResultCreateEx(void * hId, int score, void * hDetails, void ** phValue)
{
	N_BEGIN
	*phValue = new NsedMatchResultObj(NStringValue(hId), score, NArgOrNull<NObject>(hDetails, NMatchingDetailsType()));
	N_END
}

N_API NResult NsedMatchResultCreate(void * hId, int score, void ** phValue) { return NsedMatchResultCreateEx(hId, score, nullptr, phValue); }

N_API NResult NsedMatchResultGetId(void * hResult, void ** phValue)
{
	N_BEGIN
	NOutString(phValue, NArg<NsedMatchResultObj>(hResult, NsedMatchResultType())->id);
	N_END
}

N_API NResult NsedMatchResultGetScore(void * hResult, int * pValue)
{
	N_BEGIN
	*pValue = NArg<NsedMatchResultObj>(hResult, NsedMatchResultType())->score;
	N_END
}

N_API NResult NsedMatchResultGetMatchingDetails(void * hResult, void ** phValue)
{
	N_BEGIN
	*phValue = NRef(NArg<NsedMatchResultObj>(hResult, NsedMatchResultType())->details);
	N_END
}
