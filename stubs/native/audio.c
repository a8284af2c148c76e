/*
 * Stand-in for taldetecAudioWin64.dll (the taldetec audio library, for recorders whose audio does
 * not go through watch): the functions of 004_sdk/src/Audio.cs that Audio and AudioWrapper call.
 * No network and no sound: connecting to the host named in the call (siteAddress, or siteName when
 * the address is empty; an empty host is refused) opens a simulated recorder with 4 cameras,
 * 4 audio inputs (audio channels 0..3, 0 selected at first) and 1 audio output, and the commands
 * change that connection's state.
 * Handles: audio_initialize gives 0..15; audio_startup sets how many channels (connections) the
 *   handle has (at most 16); audio_connect takes the first free one and returns it, or -1.
 * Callbacks (AUDIO_CALLBACK values) run on the stand-in's one dispatch thread in call order:
 *   ON_CONNECTED               wparam channel; lparam 0; then ON_SELECTED_AUDIO_CHANNEL with the
 *                              recorder's selection
 *   ON_DISCONNECTED            wparam channel; lparam PARAM_DISCONNECT {reason 0 = disconnect call,
 *                              attachment of the connect call} (living only during the call)
 *   ON_SELECTED_AUDIO_CHANNEL  wparam the selected audio channel, when the selection changes
 *   ON_SPEAKER_OPENED/CLOSED, ON_MIC_OPENED/CLOSED  wparam channel, when the state changes
 * audio_setAudioChannel refuses a channel outside 0..3; the enable/disable calls succeed on a
 * connected channel. audio_getProductInfo answers the PRODUCT_INFO.QUERY_* ids as the watch
 * stand-in does, except that audio does not go through watch (QUERY_WATCH_AUDIO 0).
 */
#include <pthread.h>
#include <stdbool.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define EXPORT __attribute__((visibility("default")))

enum { MAX_HANDLES = 16, MAX_CHANNELS = 16, CAMERAS = 4, ALARM_INS = 4, ALARM_OUTS = 2, AUDIO_INS = 4,
       AUDIO_OUTS = 1, STREAMS = 2, KINDS = 7 };
enum { ON_CONNECTED = 0, ON_DISCONNECTED = 1, ON_SELECTED_AUDIO_CHANNEL = 2, ON_SPEAKER_OPENED = 3,
       ON_SPEAKER_CLOSED = 4, ON_MIC_OPENED = 5, ON_MIC_CLOSED = 6 };
enum { IDLE = 0, CONNECTING = 1, CONNECTED = 2 };

typedef void (*LISTENER)(int32_t hModule, uintptr_t wParam, intptr_t lParam);

#pragma pack(push, 1)
typedef struct { uint32_t _reason; void *_attachment; } PARAM_DISCONNECT;
#pragma pack(pop)

typedef struct {
	int state; bool closing, speaker, mic; int selected; uint16_t port; void *attachment;
} CONN;

typedef struct { bool used; int maxChannels; LISTENER cb[KINDS]; CONN ch[MAX_CHANNELS]; } HAUDIO;

typedef struct EVENT {
	struct EVENT *next; int h, type, ch, newState; uintptr_t w; void *payload;
} EVENT;

static HAUDIO handles[MAX_HANDLES];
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
		if (fn) fn(e->h, e->w, (intptr_t) e->payload);
		free(e->payload);
		free(e);
		pthread_mutex_lock(&mx);
		busyHandle = -1;
		pthread_cond_broadcast(&done);
	}
	return NULL;
}

/* Queues one callback (mx held). payload is malloc'd or NULL; it is freed after the call. */
static void post (int h, int type, int ch, uintptr_t w, void *payload, int newState)
{
	EVENT *e = calloc(1, sizeof *e);
	e->h = h; e->type = type; e->ch = ch; e->w = w; e->payload = payload; e->newState = newState;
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

/////////////////////////////////////////////////////////////////////////////

EXPORT int32_t audio_initialize (void)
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

EXPORT void audio_finalize (int32_t h)
{
	pthread_mutex_lock(&mx);
	if (validHandle(h)) {
		drop(h);
		memset(&handles[h], 0, sizeof handles[h]);
	}
	pthread_mutex_unlock(&mx);
}

EXPORT void audio_startup (int32_t h, int32_t maxChannels, void *hwndMain)
{
	(void) hwndMain;
	pthread_mutex_lock(&mx);
	if (validHandle(h))
		handles[h].maxChannels = maxChannels < 0 ? 0 : maxChannels > MAX_CHANNELS ? MAX_CHANNELS : maxChannels;
	pthread_mutex_unlock(&mx);
}

/* Closes every connection without callbacks. */
EXPORT void audio_cleanup (int32_t h)
{
	pthread_mutex_lock(&mx);
	if (validHandle(h)) {
		drop(h);
		memset(handles[h].ch, 0, sizeof handles[h].ch);
		handles[h].maxChannels = 0;
	}
	pthread_mutex_unlock(&mx);
}

EXPORT void audio_registerCallback (int32_t h, int32_t type, LISTENER fn)
{
	pthread_mutex_lock(&mx);
	if (validHandle(h) && type >= 0 && type < KINDS) handles[h].cb[type] = fn;
	pthread_mutex_unlock(&mx);
}

EXPORT int32_t audio_connect (int32_t h, const uint16_t *siteName, const uint16_t *siteAddress,
	const uint16_t *userName, const uint16_t *userPassword, int32_t port, int32_t isPasswordEncrypted,
	void *attachment)
{
	(void) userName; (void) userPassword; (void) isPasswordEncrypted;
	int ch = -1;
	pthread_mutex_lock(&mx);
	if (validHandle(h) && (wlen(siteAddress) || wlen(siteName))) {
		for (int i = 0; i < handles[h].maxChannels && ch < 0; i++)
			if (handles[h].ch[i].state == IDLE && !handles[h].ch[i].closing) ch = i;
		if (ch >= 0) {
			CONN *c = &handles[h].ch[ch];
			memset(c, 0, sizeof *c);
			c->port = (uint16_t) port;
			c->attachment = attachment;
			c->state = CONNECTING;
			post(h, ON_CONNECTED, ch, (uintptr_t) ch, NULL, CONNECTED);
			post(h, ON_SELECTED_AUDIO_CHANNEL, ch, 0, NULL, -1);
		}
	}
	pthread_mutex_unlock(&mx);
	return ch;
}

EXPORT void audio_disconnect (int32_t h, int32_t ch)
{
	pthread_mutex_lock(&mx);
	if (validHandle(h) && ch >= 0 && ch < handles[h].maxChannels) {
		CONN *c = &handles[h].ch[ch];
		if (c->state != IDLE && !c->closing) {
			c->closing = true;
			PARAM_DISCONNECT *p = calloc(1, sizeof *p);
			p->_reason = 0;
			p->_attachment = c->attachment;
			post(h, ON_DISCONNECTED, ch, (uintptr_t) ch, p, IDLE);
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

EXPORT int32_t audio_isConnecting (int32_t h, int32_t ch) { return stateOf(h, ch) == CONNECTING; }
EXPORT int32_t audio_isConnected (int32_t h, int32_t ch) { return stateOf(h, ch) == CONNECTED; }

/* Sets the speaker (which = 0) or mic (1) state, reporting a change. */
static int32_t setFlag (int h, int ch, int which, bool on)
{
	int32_t rc = 0;
	pthread_mutex_lock(&mx);
	CONN *c = conn(h, ch);
	if (c) {
		bool *flag = which ? &c->mic : &c->speaker;
		if (*flag != on)
			post(h, which ? (on ? ON_MIC_OPENED : ON_MIC_CLOSED) : (on ? ON_SPEAKER_OPENED : ON_SPEAKER_CLOSED),
				ch, (uintptr_t) ch, NULL, -1);
		*flag = on;
		rc = 1;
	}
	pthread_mutex_unlock(&mx);
	return rc;
}

EXPORT int32_t audio_enableSpeaker (int32_t h, int32_t ch) { return setFlag(h, ch, 0, true); }
EXPORT int32_t audio_disableSpeaker (int32_t h, int32_t ch) { return setFlag(h, ch, 0, false); }
EXPORT int32_t audio_enableMic (int32_t h, int32_t ch) { return setFlag(h, ch, 1, true); }
EXPORT int32_t audio_disableMic (int32_t h, int32_t ch) { return setFlag(h, ch, 1, false); }

EXPORT int32_t audio_setAudioChannel (int32_t h, int32_t ch, int32_t audioChannel)
{
	int32_t rc = 0;
	pthread_mutex_lock(&mx);
	CONN *c = conn(h, ch);
	if (c && audioChannel >= 0 && audioChannel < AUDIO_INS) {
		if (c->selected != audioChannel)
			post(h, ON_SELECTED_AUDIO_CHANNEL, ch, (uintptr_t) audioChannel, NULL, -1);
		c->selected = audioChannel;
		rc = 1;
	}
	pthread_mutex_unlock(&mx);
	return rc;
}

static int32_t putValue (void *target, uint32_t size, const void *value, uint32_t valueSize)
{
	if (!target || size < valueSize) return 0;
	memcpy(target, value, valueSize);
	return 1;
}

static int32_t putText (void *target, uint32_t size, const char *text)
{
	return putValue(target, size, text, (uint32_t) strlen(text) + 1);
}

EXPORT int32_t audio_getProductInfo (int32_t h, int32_t ch, int32_t query, void *target, uint32_t size)
{
	pthread_mutex_lock(&mx);
	CONN *c = conn(h, ch);
	uint16_t port = c ? c->port : 0;
	pthread_mutex_unlock(&mx);
	if (!c) return 0;
	uint8_t b;
	uint32_t id = 0x5354;
	switch (query) {
	case 1: b = CAMERAS; break;
	case 2: b = ALARM_INS; break;
	case 3: b = ALARM_OUTS; break;
	case 5: b = AUDIO_INS; break;
	case 6: b = AUDIO_OUTS; break;
	case 40: b = STREAMS; break;
	case 36: b = 0; break;
	case 24: case 25: case 26: case 27: case 38: case 41: b = 1; break;
	case 28: case 29: case 30: case 31: return putValue(target, size, &port, sizeof port);
	case 32: return putValue(target, size, &id, sizeof id);
	case 21: return putText(target, size, "02:00:00:00:00:01");
	case 22: return putText(target, size, "standin");
	case 23: return putText(target, size, "1.0.0");
	default: return 0;
	}
	return putValue(target, size, &b, 1);
}
