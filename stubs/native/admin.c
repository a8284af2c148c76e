/*
 * Stand-in for taldetecAdminWin64.dll (the taldetec admin library): the functions of
 * 004_sdk/src/Admin.cs that the Admin class calls. No network: connecting to the host named in the
 * call (siteAddress, or siteName when the address is empty; an empty host is refused) opens a
 * simulated recorder with 4 cameras and 2 alarm outputs, the recorder of the watch stand-in
 * (watch.c). The alarm outputs are the recorder's: their states are read from the file
 * ${TMPDIR:-/tmp}/taldetec-standin-<host>.alarmout that watch_setAlarmOut writes (one byte 0/1 per
 * output; missing = all off).
 * Handles: admin_initialize gives 0..15; admin_startup sets how many channels (connections) the
 *   handle has (at most 16); admin_connect takes the first free one and returns it, or -1.
 * Callback kinds (ADMIN_CALLBACK names none; the values here), run on the stand-in's one dispatch
 *   thread in call order, lparam memory living only during the call:
 *   0 connected              wparam channel; lparam 0
 *   1 disconnected           wparam channel; lparam PARAM_DISCONNECT {reason 0 = disconnect call,
 *                            attachment of the connect call}
 *   2 alarm-out status changed  wparam alarm-out index; lparam the new status
 *                            (ADMIN_ALARM_OUT_STATUS: 0 off, 1 on)
 * admin_requestStatus reads the recorder's alarm outputs and sends kind 2 for each one whose status
 *   differs from what this connection last reported (the first request reports them all).
 * admin_getStatus fills a SystemCheck (Pack 1: uint8 camera[16], uint8 alarm[16], int32 record):
 *   camera[i] 1 for each camera, alarm[i] the state of alarm output i, record 1.
 */
#include <pthread.h>
#include <stdbool.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define EXPORT __attribute__((visibility("default")))

enum { MAX_HANDLES = 16, MAX_CHANNELS = 16, CAMERAS = 4, ALARM_OUTS = 2, KINDS = 3, HOST_LEN = 128 };
enum { ON_CONNECTED = 0, ON_DISCONNECTED = 1, ON_ALARM_OUT_STATUS_CHANGED = 2 };
enum { IDLE = 0, CONNECTING = 1, CONNECTED = 2 };

typedef void (*LISTENER)(int32_t hModule, uintptr_t wParam, intptr_t lParam);

#pragma pack(push, 1)
typedef struct { uint32_t _reason; void *_attachment; } PARAM_DISCONNECT;
typedef struct { uint8_t camera[16]; uint8_t alarm[16]; int32_t record; } SystemCheck;
#pragma pack(pop)

typedef struct {
	int state; bool closing; char host[HOST_LEN]; void *attachment; uint8_t reported[ALARM_OUTS];
} CONN;

typedef struct { bool used; int maxChannels; LISTENER cb[KINDS]; CONN ch[MAX_CHANNELS]; } HADMIN;

typedef struct EVENT {
	struct EVENT *next; int h, type, ch, newState; uintptr_t w; intptr_t l; void *payload;
} EVENT;

static HADMIN handles[MAX_HANDLES];
static pthread_mutex_t mx = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t queued = PTHREAD_COND_INITIALIZER, done = PTHREAD_COND_INITIALIZER;
static EVENT *head, *tail;
static pthread_t dispatcher;
static bool dispatcherRunning;
static int busyHandle = -1;

static void *dispatch (void *arg)
{
	(void) arg;
	pthread_mutex_lock(&mx);
	for (;;) {
		while (!head) pthread_cond_wait(&queued, &mx);
		EVENT *e = head;
		if (!(head = e->next)) tail = NULL;
		if (e->newState >= 0) {
			handles[e->h].ch[e->ch].state = e->newState;
			if (e->newState == IDLE) handles[e->h].ch[e->ch].closing = false;
		}
		LISTENER fn = handles[e->h].used ? handles[e->h].cb[e->type] : NULL;
		busyHandle = e->h;
		pthread_mutex_unlock(&mx);
		if (fn) fn(e->h, e->w, e->payload ? (intptr_t) e->payload : e->l);
		free(e->payload);
		free(e);
		pthread_mutex_lock(&mx);
		busyHandle = -1;
		pthread_cond_broadcast(&done);
	}
	return NULL;
}

/* Queues one callback (mx held); lparam is payload (malloc'd, freed after the call) or else l. */
static void post (int h, int type, int ch, uintptr_t w, intptr_t l, void *payload, int newState)
{
	EVENT *e = calloc(1, sizeof *e);
	e->h = h; e->type = type; e->ch = ch; e->w = w; e->l = l; e->payload = payload; e->newState = newState;
	if (tail) tail->next = e; else head = e;
	tail = e;
	if (!dispatcherRunning) {
		dispatcherRunning = true;
		pthread_create(&dispatcher, NULL, dispatch, NULL);
		pthread_detach(dispatcher);
	}
	pthread_cond_signal(&queued);
}

static void drop (int h)
{
	for (EVENT **p = &head; *p; ) {
		EVENT *e = *p;
		if (e->h == h) { *p = e->next; free(e->payload); free(e); } else p = &e->next;
	}
	tail = NULL;
	for (EVENT *e = head; e; e = e->next) tail = e;
	if (!(dispatcherRunning && pthread_equal(pthread_self(), dispatcher)))
		while (busyHandle == h) pthread_cond_wait(&done, &mx);
}

static bool validHandle (int h) { return h >= 0 && h < MAX_HANDLES && handles[h].used; }

static CONN *conn (int h, int ch)
{
	if (!validHandle(h) || ch < 0 || ch >= handles[h].maxChannels) return NULL;
	CONN *c = &handles[h].ch[ch];
	return c->state == CONNECTED && !c->closing ? c : NULL;
}

static size_t wlen (const uint16_t *s) { size_t n = 0; while (s && s[n]) n++; return n; }

static void readAlarmOuts (const char *host, uint8_t *states)
{
	const char *dir = getenv("TMPDIR");
	char name[HOST_LEN], path[512];
	size_t i;
	for (i = 0; host[i] && i < HOST_LEN - 1; i++) {
		char c = host[i];
		name[i] = (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '.' || c == '-' ? c : '_';
	}
	name[i] = 0;
	snprintf(path, sizeof path, "%s/taldetec-standin-%s.alarmout", dir && *dir ? dir : "/tmp", name);
	memset(states, 0, ALARM_OUTS);
	FILE *f = fopen(path, "rb");
	if (f) {
		if (fread(states, 1, ALARM_OUTS, f) != ALARM_OUTS) memset(states, 0, ALARM_OUTS);
		fclose(f);
	}
}

/////////////////////////////////////////////////////////////////////////////

EXPORT int32_t admin_initialize (void)
{
	int h = -1;
	pthread_mutex_lock(&mx);
	for (int i = 0; i < MAX_HANDLES && h < 0; i++)
		if (!handles[i].used) {
			memset(&handles[i], 0, sizeof handles[i]);
			handles[i].used = true;
			h = i;
		}
	pthread_mutex_unlock(&mx);
	return h;
}

EXPORT void admin_finalize (int32_t h)
{
	pthread_mutex_lock(&mx);
	if (validHandle(h)) {
		drop(h);
		memset(&handles[h], 0, sizeof handles[h]);
	}
	pthread_mutex_unlock(&mx);
}

EXPORT void admin_startup (int32_t h, int32_t maxChannels, int32_t maxCallbackChannels, int32_t callbackPort)
{
	(void) maxCallbackChannels; (void) callbackPort;
	pthread_mutex_lock(&mx);
	if (validHandle(h))
		handles[h].maxChannels = maxChannels < 0 ? 0 : maxChannels > MAX_CHANNELS ? MAX_CHANNELS : maxChannels;
	pthread_mutex_unlock(&mx);
}

/* Closes every connection without callbacks. */
EXPORT void admin_cleanup (int32_t h)
{
	pthread_mutex_lock(&mx);
	if (validHandle(h)) {
		drop(h);
		memset(handles[h].ch, 0, sizeof handles[h].ch);
		handles[h].maxChannels = 0;
	}
	pthread_mutex_unlock(&mx);
}

EXPORT void admin_registerCallback (int32_t h, int32_t type, LISTENER fn)
{
	pthread_mutex_lock(&mx);
	if (validHandle(h) && type >= 0 && type < KINDS) handles[h].cb[type] = fn;
	pthread_mutex_unlock(&mx);
}

EXPORT int32_t admin_connect (int32_t h, const uint16_t *siteName, const uint16_t *siteAddress,
	const uint16_t *userName, const uint16_t *userPassword, int32_t adminPort, int32_t watchPort,
	int32_t isPasswordEncrypted, void *attachment)
{
	(void) userName; (void) userPassword; (void) adminPort; (void) watchPort; (void) isPasswordEncrypted;
	const uint16_t *host = wlen(siteAddress) ? siteAddress : siteName;
	size_t n = wlen(host);
	int ch = -1;
	pthread_mutex_lock(&mx);
	if (validHandle(h) && n > 0 && n < HOST_LEN) {
		for (int i = 0; i < handles[h].maxChannels && ch < 0; i++)
			if (handles[h].ch[i].state == IDLE && !handles[h].ch[i].closing) ch = i;
		if (ch >= 0) {
			CONN *c = &handles[h].ch[ch];
			memset(c, 0, sizeof *c);
			for (size_t k = 0; k < n; k++) c->host[k] = host[k] < 0x80 ? (char) host[k] : '_';
			memset(c->reported, 0xFF, sizeof c->reported);
			c->attachment = attachment;
			c->state = CONNECTING;
			post(h, ON_CONNECTED, ch, (uintptr_t) ch, 0, NULL, CONNECTED);
		}
	}
	pthread_mutex_unlock(&mx);
	return ch;
}

EXPORT void admin_disconnect (int32_t h, int32_t ch)
{
	pthread_mutex_lock(&mx);
	if (validHandle(h) && ch >= 0 && ch < handles[h].maxChannels) {
		CONN *c = &handles[h].ch[ch];
		if (c->state != IDLE && !c->closing) {
			c->closing = true;
			PARAM_DISCONNECT *p = calloc(1, sizeof *p);
			p->_reason = 0;
			p->_attachment = c->attachment;
			post(h, ON_DISCONNECTED, ch, (uintptr_t) ch, 0, p, IDLE);
		}
	}
	pthread_mutex_unlock(&mx);
}

static int stateOf (int h, int ch)
{
	int s = IDLE;
	pthread_mutex_lock(&mx);
	if (validHandle(h) && ch >= 0 && ch < handles[h].maxChannels) s = handles[h].ch[ch].state;
	pthread_mutex_unlock(&mx);
	return s;
}

EXPORT int32_t admin_isConnecting (int32_t h, int32_t ch) { return stateOf(h, ch) == CONNECTING; }
EXPORT int32_t admin_isConnected (int32_t h, int32_t ch) { return stateOf(h, ch) == CONNECTED; }

EXPORT void admin_requestStatus (int32_t h, int32_t ch)
{
	pthread_mutex_lock(&mx);
	CONN *c = conn(h, ch);
	if (c) {
		uint8_t states[ALARM_OUTS];
		readAlarmOuts(c->host, states);
		for (int i = 0; i < ALARM_OUTS; i++)
			if (c->reported[i] != states[i]) {
				c->reported[i] = states[i];
				post(h, ON_ALARM_OUT_STATUS_CHANGED, ch, (uintptr_t) i, states[i], NULL, -1);
			}
	}
	pthread_mutex_unlock(&mx);
}

EXPORT void admin_getStatus (int32_t h, int32_t ch, SystemCheck *status)
{
	pthread_mutex_lock(&mx);
	CONN *c = conn(h, ch);
	if (c && status) {
		uint8_t states[ALARM_OUTS];
		readAlarmOuts(c->host, states);
		memset(status, 0, sizeof *status);
		for (int i = 0; i < CAMERAS; i++) status->camera[i] = 1;
		memcpy(status->alarm, states, ALARM_OUTS);
		status->record = 1;
	}
	pthread_mutex_unlock(&mx);
}
