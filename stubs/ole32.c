/* Stand-in for SpatialAnalyzer's "SA Open Instrument" ActiveX control (CLSID
   {3242BBBB-D956-4FF6-99D8-646DC14B25E5}) and for the COM activation that Mono calls in "ole32"
   when SAOpenInstLib creates the control. It is not SpatialAnalyzer: PopLogonDialog logs on at once,
   and what SpatialAnalyzer would receive from SendMeasurements and SendCloud is written, one line a
   point in tab-separated fields, to the file that SA_STANDIN_OUT names (appended), else to standard output.
   SAStandIn_ConnectToHardware and SAStandIn_SetColGroupTarget play SpatialAnalyzer's side: they
   raise the control's two events on every advised sink. Built by gcc into stubs/libole32.so. */
#define _GNU_SOURCE
#include <pthread.h>
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef int32_t HRESULT;
typedef uint16_t WCHAR;
typedef WCHAR *BSTR;
typedef short VARIANT_BOOL;
typedef struct { uint32_t data1; uint16_t data2, data3; uint8_t data4[8]; } GUID;
typedef void **Unknown; /* a COM interface pointer points to its vtable pointer */

#define S_OK 0
#define E_NOTIMPL ((HRESULT)0x80004001)
#define E_NOINTERFACE ((HRESULT)0x80004002)
#define E_OUTOFMEMORY ((HRESULT)0x8007000E)
#define REGDB_E_CLASSNOTREG ((HRESULT)0x80040154)
#define CONNECT_E_NOCONNECTION ((HRESULT)0x80040200)
#define CONNECT_E_CANNOTCONNECT ((HRESULT)0x80040202)
#define RESULT(value) (*result = (value) ? -1 : 0, S_OK)

static const GUID IID_IUnknown = { 0x00000000, 0x0000, 0x0000, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };
static const GUID IID_IDispatch = { 0x00020400, 0x0000, 0x0000, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };
static const GUID IID_IConnectionPointContainer = { 0xB196B284, 0xBAB4, 0x101A, { 0xB6, 0x9C, 0x00, 0xAA, 0x00, 0x34, 0x1D, 0x07 } };
static const GUID IID_IConnectionPoint = { 0xB196B286, 0xBAB4, 0x101A, { 0xB6, 0x9C, 0x00, 0xAA, 0x00, 0x34, 0x1D, 0x07 } };
static const GUID IID__DSAOpenInst = { 0x85B8AE91, 0xF791, 0x41A6, { 0xAE, 0x91, 0x40, 0xF9, 0xE7, 0x00, 0xF3, 0x6E } };
static const GUID IID__DSAOpenInstEvents = { 0x1C227319, 0x6256, 0x4B87, { 0x88, 0xAD, 0x89, 0xBC, 0x85, 0x10, 0x37, 0x94 } };
static const GUID CLSID_SAOpenInst = { 0x3242BBBB, 0xD956, 0x4FF6, { 0x99, 0xD8, 0x64, 0x6D, 0xC1, 0x4B, 0x25, 0xE5 } };

typedef struct Control Control;
typedef struct { void **vtbl; Control *owner; } Itf;
typedef struct Sink { uint32_t cookie; Unknown *events; struct Sink *next; } Sink;
typedef struct { double *values; size_t count, size; } Values;

struct Control
{
	Itf dispatch, container, point; /* the control, its connection point container, its one connection point */
	uint32_t refs, lastCookie;
	int loggedOn;
	Values measurements, cloud;
	Sink *sinks;
	Control *next;
};

static Control *live;
static pthread_mutex_t liveLock = PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP;

static int same(const GUID *a, const GUID *b) { return memcmp(a, b, sizeof(GUID)) == 0; }
static HRESULT NotImplemented(void) { return E_NOTIMPL; }
static HRESULT ReleaseUnknown(Unknown *unknown) { return ((HRESULT (*)(Unknown *))(*unknown)[2])(unknown); }

static HRESULT AddRef(Itf *self) { return __atomic_add_fetch(&self->owner->refs, 1, __ATOMIC_SEQ_CST); }

static HRESULT Release(Itf *self)
{
	Control *c = self->owner;
	uint32_t refs = __atomic_sub_fetch(&c->refs, 1, __ATOMIC_SEQ_CST);
	if (refs)
		return refs;
	pthread_mutex_lock(&liveLock);
	for (Control **p = &live; *p; p = &(*p)->next)
		if (*p == c)
		{
			*p = c->next;
			break;
		}
	pthread_mutex_unlock(&liveLock);
	while (c->sinks)
	{
		Sink *s = c->sinks;
		c->sinks = s->next;
		ReleaseUnknown(s->events);
		free(s);
	}
	free(c->measurements.values);
	free(c->cloud.values);
	free(c);
	return 0;
}

/* The control and its container share one identity; the connection point has its own. */
static HRESULT QueryInterface(Itf *self, const GUID *iid, Itf **out)
{
	Control *c = self->owner;
	if (self == &c->point)
		*out = same(iid, &IID_IUnknown) || same(iid, &IID_IConnectionPoint) ? self : NULL;
	else if (same(iid, &IID_IUnknown) || same(iid, &IID_IDispatch) || same(iid, &IID__DSAOpenInst))
		*out = &c->dispatch;
	else
		*out = same(iid, &IID_IConnectionPointContainer) ? &c->container : NULL;
	if (!*out)
		return E_NOINTERFACE;
	AddRef(*out);
	return S_OK;
}

static FILE *OpenOutput(void)
{
	const char *name = getenv("SA_STANDIN_OUT");
	FILE *out = name && *name ? fopen(name, "a") : NULL;
	return out ? out : stdout;
}

static void CloseOutput(FILE *out)
{
	if (out == stdout)
		fflush(out);
	else
		fclose(out);
}

/* A field: its key and a BSTR's UTF-16 text, written as UTF-8. */
static void PutName(FILE *out, const char *key, const WCHAR *text)
{
	fprintf(out, "\t%s=", key);
	uint32_t length = text ? ((const uint32_t *)text)[-1] / 2 : 0;
	for (uint32_t i = 0; i < length; i++)
	{
		uint32_t ch = text[i];
		if (ch >= 0xD800 && ch < 0xDC00 && i + 1 < length)
			ch = 0x10000 + ((ch - 0xD800) << 10) + (text[++i] - 0xDC00);
		if (ch < 0x80)
			fputc(ch, out);
		else if (ch < 0x800)
			fprintf(out, "%c%c", 0xC0 | ch >> 6, 0x80 | (ch & 0x3F));
		else if (ch < 0x10000)
			fprintf(out, "%c%c%c", 0xE0 | ch >> 12, 0x80 | (ch >> 6 & 0x3F), 0x80 | (ch & 0x3F));
		else
			fprintf(out, "%c%c%c%c", 0xF0 | ch >> 18, 0x80 | (ch >> 12 & 0x3F), 0x80 | (ch >> 6 & 0x3F), 0x80 | (ch & 0x3F));
	}
}

/* Each value in its shortest form that reads back to the same double. */
static void PutValues(FILE *out, const char *const *keys, const double *values, size_t count)
{
	char text[32];
	for (size_t i = 0; i < count; i++)
	{
		for (int digits = 15; digits <= 17; digits++)
		{
			snprintf(text, sizeof text, "%.*g", digits, values[i]);
			if (strtod(text, NULL) == values[i])
				break;
		}
		fprintf(out, "\t%s=%s", keys[i], text);
	}
}

static int Append(Values *list, const double *values, size_t count)
{
	if (list->count + count > list->size)
	{
		size_t size = list->size ? list->size * 2 : 48;
		double *grown = realloc(list->values, size * sizeof(double));
		if (!grown)
			return 0;
		list->values = grown;
		list->size = size;
	}
	memcpy(list->values + list->count, values, count * sizeof(double));
	list->count += count;
	return 1;
}

static HRESULT AboutBox(Itf *self)
{
	FILE *out = OpenOutput();
	fprintf(out, "AboutBox\tSA Open Instrument stand-in (stubs/libole32.so), not SpatialAnalyzer\n");
	CloseOutput(out);
	return S_OK;
}

static HRESULT IsConnected(Itf *self, VARIANT_BOOL *result) { return RESULT(self->owner->loggedOn); }
static HRESULT PopLogonDialog(Itf *self, VARIANT_BOOL *result) { return RESULT(self->owner->loggedOn = 1); }

static HRESULT SendMeasurements(Itf *self, BSTR collectionName, BSTR groupName, BSTR targetName, double planarOffset, double radialOffset, VARIANT_BOOL *result)
{
	static const char *const offsetKeys[] = { "planarOffset", "radialOffset" };
	static const char *const keys[] = { "x", "y", "z", "xUncert", "yUncert", "zUncert" };
	Control *c = self->owner;
	double offsets[] = { planarOffset, radialOffset };
	if (!c->loggedOn || !c->measurements.count)
		return RESULT(0);
	FILE *out = OpenOutput();
	for (size_t i = 0; i < c->measurements.count; i += 6)
	{
		fputs("SendMeasurements", out);
		PutName(out, "collection", collectionName);
		PutName(out, "group", groupName);
		PutName(out, "target", targetName);
		PutValues(out, offsetKeys, offsets, 2);
		PutValues(out, keys, c->measurements.values + i, 6);
		fputc('\n', out);
	}
	CloseOutput(out);
	return RESULT(1);
}

static HRESULT ClearMeasurements(Itf *self) { self->owner->measurements.count = 0; return S_OK; }
static HRESULT ClearCloud(Itf *self) { self->owner->cloud.count = 0; return S_OK; }

static HRESULT AddMeasurement(Itf *self, double XValue, double YValue, double ZValue, double XUncert, double YUncert, double ZUncert, VARIANT_BOOL *result)
{
	double values[] = { XValue, YValue, ZValue, XUncert, YUncert, ZUncert };
	return RESULT(Append(&self->owner->measurements, values, 6));
}

static HRESULT AddCloudPoint(Itf *self, double XValue, double YValue, double ZValue, VARIANT_BOOL *result)
{
	double values[] = { XValue, YValue, ZValue };
	return RESULT(Append(&self->owner->cloud, values, 3));
}

static HRESULT SendCloud(Itf *self, BSTR cloudName, BSTR collectionName, VARIANT_BOOL *result)
{
	static const char *const keys[] = { "x", "y", "z" };
	Control *c = self->owner;
	if (!c->loggedOn || !c->cloud.count)
		return RESULT(0);
	FILE *out = OpenOutput();
	for (size_t i = 0; i < c->cloud.count; i += 3)
	{
		fputs("SendCloud", out);
		PutName(out, "cloud", cloudName);
		PutName(out, "collection", collectionName);
		PutValues(out, keys, c->cloud.values + i, 3);
		fputc('\n', out);
	}
	CloseOutput(out);
	return RESULT(1);
}

static HRESULT FindConnectionPoint(Itf *self, const GUID *iid, Itf **point)
{
	*point = same(iid, &IID__DSAOpenInstEvents) ? &self->owner->point : NULL;
	if (!*point)
		return CONNECT_E_NOCONNECTION;
	AddRef(*point);
	return S_OK;
}

static HRESULT Advise(Itf *self, Unknown *sink, uint32_t *cookie)
{
	Control *c = self->owner;
	Unknown *events = NULL;
	Sink *s;
	if (!sink || ((HRESULT (*)(Unknown *, const GUID *, Unknown **))(*sink)[0])(sink, &IID__DSAOpenInstEvents, &events) < 0 || !events)
		return CONNECT_E_CANNOTCONNECT;
	if (!(s = calloc(1, sizeof *s)))
	{
		ReleaseUnknown(events);
		return E_OUTOFMEMORY;
	}
	s->events = events;
	pthread_mutex_lock(&liveLock);
	s->cookie = *cookie = ++c->lastCookie;
	Sink **last = &c->sinks;
	while (*last)
		last = &(*last)->next;
	*last = s;
	pthread_mutex_unlock(&liveLock);
	return S_OK;
}

static HRESULT Unadvise(Itf *self, uint32_t cookie)
{
	Sink *found = NULL;
	pthread_mutex_lock(&liveLock);
	for (Sink **p = &self->owner->sinks; *p; p = &(*p)->next)
		if ((*p)->cookie == cookie)
		{
			found = *p;
			*p = found->next;
			break;
		}
	pthread_mutex_unlock(&liveLock);
	if (!found)
		return CONNECT_E_NOCONNECTION;
	ReleaseUnknown(found->events);
	free(found);
	return S_OK;
}

static void *controlVtbl[] = { QueryInterface, AddRef, Release, NotImplemented, NotImplemented, NotImplemented, NotImplemented,
	AboutBox, IsConnected, PopLogonDialog, SendMeasurements, ClearMeasurements, ClearCloud, AddMeasurement, AddCloudPoint, SendCloud };
static void *containerVtbl[] = { QueryInterface, AddRef, Release, NotImplemented, FindConnectionPoint };
static void *pointVtbl[] = { QueryInterface, AddRef, Release, NotImplemented, NotImplemented, Advise, Unadvise, NotImplemented };

HRESULT CoCreateInstance(const GUID *clsid, void *outer, uint32_t context, const GUID *iid, Itf **out)
{
	Control *c;
	HRESULT hr;
	*out = NULL;
	if (!same(clsid, &CLSID_SAOpenInst))
		return REGDB_E_CLASSNOTREG;
	if (!(c = calloc(1, sizeof *c)))
		return E_OUTOFMEMORY;
	c->dispatch = (Itf){ controlVtbl, c };
	c->container = (Itf){ containerVtbl, c };
	c->point = (Itf){ pointVtbl, c };
	c->refs = 1;
	pthread_mutex_lock(&liveLock);
	c->next = live;
	live = c;
	pthread_mutex_unlock(&liveLock);
	hr = QueryInterface(&c->dispatch, iid, out);
	Release(&c->dispatch);
	return hr;
}

static BSTR AllocText(const char *text)
{
	uint32_t *block = malloc(sizeof(uint32_t) + 2 * strlen(text) + 2);
	WCHAR *chars = (WCHAR *)(block + 1);
	size_t n = 0;
	for (const unsigned char *p = (const unsigned char *)text; *p; )
	{
		uint32_t ch = *p++;
		int more = ch >= 0xF0 ? 3 : ch >= 0xE0 ? 2 : ch >= 0xC0 ? 1 : 0;
		if (more)
			ch &= 0x3F >> more;
		while (more-- && *p)
			ch = ch << 6 | (*p++ & 0x3F);
		if (ch >= 0x10000)
		{
			chars[n++] = 0xD800 + ((ch - 0x10000) >> 10);
			ch = 0xDC00 + (ch & 0x3FF);
		}
		chars[n++] = ch;
	}
	chars[n] = 0;
	block[0] = n * 2;
	return chars;
}

/* SpatialAnalyzer's side: slot 7 of _DSAOpenInstEvents is OnConnectToHardware, slot 8 OnSetColGroupTarget. */
static void Raise(int slot, const char *collection, const char *group, const char *target)
{
	BSTR names[3] = { NULL, NULL, NULL };
	if (slot == 8)
	{
		names[0] = AllocText(collection);
		names[1] = AllocText(group);
		names[2] = AllocText(target);
	}
	pthread_mutex_lock(&liveLock);
	for (Control *c = live; c; c = c->next)
		for (Sink *s = c->sinks; s; s = s->next)
			if (slot == 7)
				((HRESULT (*)(Unknown *))(*s->events)[7])(s->events);
			else
				((HRESULT (*)(Unknown *, BSTR, BSTR, BSTR))(*s->events)[8])(s->events, names[0], names[1], names[2]);
	pthread_mutex_unlock(&liveLock);
	for (int i = 0; i < 3; i++)
		if (names[i])
			free((uint32_t *)names[i] - 1);
}

void SAStandIn_ConnectToHardware(void) { Raise(7, NULL, NULL, NULL); }

void SAStandIn_SetColGroupTarget(const char *collection, const char *group, const char *target) { Raise(8, collection, group, target); }
