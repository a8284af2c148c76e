/*
 * Stand-in for taldetecWatchWin64.dll (the taldetec live-watch library): the functions of
 * 004_sdk/src/Watch.cs that the Watch class calls. No network: connecting to the host named in the
 * call (siteAddress, or siteName when the address is empty; an empty host is refused) opens a
 * simulated recorder, and every answer comes from that connection's state.
 *
 * Recorder: 4 cameras ("Camera 1".."Camera 4"), 4 alarm inputs, 2 alarm outputs, 4 audio inputs,
 *   1 audio output, 2 streams (stream 0 64x48 at 30 fps, stream 1 32x24 at 15 fps). Cameras 0 and 1
 *   have PTZ (and need presets). Product id 0x5354, build "standin", version "1.0.0", MAC
 *   "02:00:00:00:00:01", unified port (every service port is the port of the connect call),
 *   audio through watch. Every user has every authority; there is no IDR device.
 * Handles: watch_initialize gives 0..15; watch_startup sets how many channels (connections) the
 *   handle has (at most 16); watch_connect takes the first free one and returns it, or -1.
 * Callbacks (WATCH_CALLBACK values) run on the stand-in's one dispatch thread, in call order;
 *   lparam memory lives only during the call:
 *   ON_CONNECTED_WATCH     wparam channel; lparam PARAMW_ONCONNECTED {4, 4 alarm-ins, 4 audios, 0}
 *   ON_DISCONNECTED_WATCH  wparam channel; lparam PARAM_DISCONNECT {reason 0 = disconnect call,
 *                          attachment of the connect call}
 *   ON_FRAME_LOADED        wparam channel; lparam PARAMWS_FRAMEINFO, one per change:
 *     video: a key frame (FRAME_TYPE I, decoder 0) of each stream in the camera's stream mask, sent
 *       when a camera joins the live list, its stream mask changes, or a PTZ command moves it.
 *       Data: cx*cy pixels of 4 bytes B,G,R,A (gray, A 255), no header. The picture is a window on
 *       a fixed scene, scene(u,v) = (u*4 + v*16) & 0xFF, so pixel (x,y) = scene(pan + x/zoom,
 *       tilt + y/zoom).
 *     audio: when a camera's audio is switched on, one FRAME_TYPE WIS_AUDIO frame of 320 bytes of
 *       16-bit 8 kHz mono silence (cx = cy = 0).
 *   ON_STATUS_LOADED       wparam channel; lparam WATCH_NETSTATUS (answer to watch_sendRequestCheck)
 *   ON_AUDIO_OUT_OPEN_RESULT wparam (1 opened / 0 refused) << 16 | device; lparam PARAMW_AUDIOINFO
 *                          {device, PCM 1, 1 channel, 8000 Hz, 16 bits}
 *   ON_AUDIO_STREAM_CLOSED wparam device; lparam 0
 * PTZ (watch_setPtz, PARAMW_PTZCOMMAND): command 1 pan left, 2 pan right, 3 tilt up, 4 tilt down,
 *   5 zoom in, 6 zoom out, by `argument` steps (zoom 1..8); other commands and cameras without PTZ
 *   change nothing.
 * Status (watch_getStatus, ON_STATUS_LOADED): WATCH_NETSTATUS; _camStatus 1 for a camera in the
 *   live list, _ptzAvailable 1 for a PTZ camera, _audioAvailable 1 for a camera with audio;
 *   _szSiteDesc the site name of the connect call (the host when empty). watch_getStatus fills
 *   at most _dwSize bytes.
 * Audio device ids are camera numbers. Audio lists: watch_setAudioList takes one on/off byte per
 *   camera, watch_setAudioList_v2 (like watch_setCameraList_v2) the camera numbers that are on.
 * Alarm outputs belong to the recorder, not the connection: their states are kept in the file
 *   ${TMPDIR:-/tmp}/taldetec-standin-<host>.alarmout (one byte 0/1 per output; missing = off),
 *   which the admin stand-in (admin.c) reads for the same host.
 */
#include <pthread.h>
#include <stdbool.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define EXPORT __attribute__((visibility("default")))

enum { MAX_HANDLES = 16, MAX_CHANNELS = 16, CAMERAS = 4, ALARM_INS = 4, ALARM_OUTS = 2,
       AUDIO_INS = 4, AUDIO_OUTS = 1, STREAMS = 2, MAX_LISTENER = 21, HOST_LEN = 128 };
enum { ON_CONNECTED_WATCH = 0, ON_DISCONNECTED_WATCH = 1, ON_FRAME_LOADED = 2, ON_STATUS_LOADED = 4,
       ON_AUDIO_OUT_OPEN_RESULT = 15, ON_AUDIO_STREAM_CLOSED = 17 };
enum { FRAME_I = 0, FRAME_WIS_AUDIO = 8 };
enum { IDLE = 0, CONNECTING = 1, CONNECTED = 2 };

typedef void (*LISTENER)(int32_t hModule, uintptr_t wParam, intptr_t lParam);

typedef struct { uint16_t _camcount, _alarmcnt, _audiocnt, _dummy; } PARAMW_ONCONNECTED;
#pragma pack(push, 1)
typedef struct { uint32_t _reason; void *_attachment; } PARAM_DISCONNECT;
#pragma pack(pop)
typedef struct {
	uint8_t _hostcamera; int64_t _tmTick; uint8_t _frameType, _byField, _fvolHeader;
	uint16_t _cxImage, _cyImage; uint8_t _decoder; void *_lpBuffer; uint32_t _szBuffer;
} PARAMWS_FRAMEINFO;
typedef struct { int32_t _channel; uint16_t _formatTag, _channels; uint32_t _samplesPerSec; uint16_t _bitsPerSample; } PARAMW_AUDIOINFO;
typedef struct { uint32_t _resolution; uint16_t _fps; uint32_t _bitrate; uint8_t _codec; } PARAMW_MULTISTREAMINFO;
typedef struct { int32_t _dwSize; uint16_t _camera, _command, _argument; } PARAMW_PTZCOMMAND;
typedef struct {
	uint32_t _dwSize; uint16_t _cameraCount, _sensorCount; uint16_t _szSiteDesc[32];
	uint16_t _szCameraDesc[32][32];
	uint8_t _camStatus[32], _ptzAvailable[32], _audioAvailable[32], _covertLevel[32];
} WATCH_NETSTATUS;

typedef struct {
	int state; bool closing;
	char host[HOST_LEN]; uint16_t site[32]; uint16_t port; void *attachment;
	uint8_t live[CAMERAS], streams[CAMERAS], audio[CAMERAS], audioOut[CAMERAS], mic[CAMERAS];
	int pan[CAMERAS], tilt[CAMERAS], zoom[CAMERAS];
} CONN;

typedef struct { bool used; int maxChannels; LISTENER cb[MAX_LISTENER]; CONN ch[MAX_CHANNELS]; } HWATCH;

typedef struct EVENT {
	struct EVENT *next; int h, type, ch, newState; uintptr_t w; void *payload;
} EVENT;

static HWATCH handles[MAX_HANDLES];
static pthread_mutex_t mx = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t queued = PTHREAD_COND_INITIALIZER, done = PTHREAD_COND_INITIALIZER;
static EVENT *head, *tail;
static pthread_t dispatcher;
static bool dispatcherRunning, audioStarted;
static int busyHandle = -1;

static const int streamW[STREAMS] = { 64, 32 }, streamH[STREAMS] = { 48, 24 }, streamFps[STREAMS] = { 30, 15 };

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

/* Drops the queued callbacks of h and waits for one running (unless called from inside it). */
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

/* The connected channel (mx held), or NULL. */
static CONN *conn (int h, int ch)
{
	if (!validHandle(h) || ch < 0 || ch >= handles[h].maxChannels) return NULL;
	CONN *c = &handles[h].ch[ch];
	return c->state == CONNECTED && !c->closing ? c : NULL;
}

static size_t wlen (const uint16_t *s) { size_t n = 0; while (s && s[n]) n++; return n; }

static void alarmPath (const char *host, char *path, size_t size)
{
	const char *dir = getenv("TMPDIR");
	char name[HOST_LEN];
	size_t i;
	for (i = 0; host[i] && i < HOST_LEN - 1; i++) {
		char c = host[i];
		name[i] = (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '.' || c == '-' ? c : '_';
	}
	name[i] = 0;
	snprintf(path, size, "%s/taldetec-standin-%s.alarmout", dir && *dir ? dir : "/tmp", name);
}

static void frameHeader (PARAMWS_FRAMEINFO *f, int camera, int type, int cx, int cy, uint32_t size)
{
	struct timespec ts;
	clock_gettime(CLOCK_MONOTONIC, &ts);
	f->_hostcamera = (uint8_t) camera;
	f->_tmTick = (int64_t) ((uint32_t) (ts.tv_sec * 1000 + ts.tv_nsec / 1000000));
	f->_frameType = (uint8_t) type;
	f->_cxImage = (uint16_t) cx;
	f->_cyImage = (uint16_t) cy;
	f->_lpBuffer = f + 1;
	f->_szBuffer = size;
}

/* Key frames of every stream in the camera's mask (mx held). */
static void postVideo (int h, int ch, int camera)
{
	CONN *c = &handles[h].ch[ch];
	for (int s = 0; s < STREAMS; s++) {
		if (!(c->streams[camera] & (1 << s))) continue;
		int cx = streamW[s], cy = streamH[s];
		uint32_t size = (uint32_t) (cx * cy * 4);
		PARAMWS_FRAMEINFO *f = calloc(1, sizeof *f + size);
		frameHeader(f, camera, FRAME_I, cx, cy, size);
		uint8_t *px = (uint8_t *) (f + 1);
		for (int y = 0; y < cy; y++)
			for (int x = 0; x < cx; x++, px += 4) {
				int u = c->pan[camera] + x / c->zoom[camera], v = c->tilt[camera] + y / c->zoom[camera];
				px[0] = px[1] = px[2] = (uint8_t) (u * 4 + v * 16);
				px[3] = 0xFF;
			}
		post(h, ON_FRAME_LOADED, ch, (uintptr_t) ch, f, -1);
	}
}

static void postAudio (int h, int ch, int camera)
{
	PARAMWS_FRAMEINFO *f = calloc(1, sizeof *f + 320);
	frameHeader(f, camera, FRAME_WIS_AUDIO, 0, 0, 320);
	post(h, ON_FRAME_LOADED, ch, (uintptr_t) ch, f, -1);
}

static void fillStatus (CONN *c, WATCH_NETSTATUS *s)
{
	memset(s, 0, sizeof *s);
	s->_dwSize = sizeof *s;
	s->_cameraCount = CAMERAS;
	s->_sensorCount = ALARM_INS;
	memcpy(s->_szSiteDesc, c->site, sizeof c->site);
	for (int i = 0; i < CAMERAS; i++) {
		char title[16];
		snprintf(title, sizeof title, "Camera %d", i + 1);
		for (int k = 0; title[k]; k++) s->_szCameraDesc[i][k] = (uint16_t) title[k];
		s->_camStatus[i] = c->live[i];
		s->_ptzAvailable[i] = i < 2;
		s->_audioAvailable[i] = i < AUDIO_INS;
	}
}

/* Sets the audio on/off flags; a camera switched on sends an audio frame (mx held). */
static void setAudio (int h, int ch, const uint8_t *on)
{
	CONN *c = &handles[h].ch[ch];
	for (int i = 0; i < CAMERAS; i++) {
		bool was = c->audio[i];
		c->audio[i] = on[i] ? 1 : 0;
		if (c->audio[i] && !was) postAudio(h, ch, i);
	}
}

static void setLive (int h, int ch, const uint8_t *on)
{
	CONN *c = &handles[h].ch[ch];
	for (int i = 0; i < CAMERAS; i++) {
		bool was = c->live[i];
		c->live[i] = on[i] ? 1 : 0;
		if (c->live[i] && !was) postVideo(h, ch, i);
	}
}

/* A list of camera numbers as on/off flags. */
static bool listToFlags (const uint8_t *list, int length, uint8_t *on)
{
	memset(on, 0, CAMERAS);
	for (int i = 0; list && i < length; i++) {
		if (list[i] >= CAMERAS) return false;
		on[list[i]] = 1;
	}
	return true;
}

static bool flagsToFlags (const uint8_t *flags, int length, uint8_t *on)
{
	memset(on, 0, CAMERAS);
	if (length > CAMERAS) return false;
	for (int i = 0; flags && i < length; i++) on[i] = flags[i] ? 1 : 0;
	return true;
}

/////////////////////////////////////////////////////////////////////////////

EXPORT int32_t watch_initialize (void)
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

EXPORT void watch_finalize (int32_t h)
{
	pthread_mutex_lock(&mx);
	if (validHandle(h)) {
		drop(h);
		memset(&handles[h], 0, sizeof handles[h]);
	}
	pthread_mutex_unlock(&mx);
}

EXPORT void watch_startup (int32_t h, int32_t maxChannels)
{
	pthread_mutex_lock(&mx);
	if (validHandle(h))
		handles[h].maxChannels = maxChannels < 0 ? 0 : maxChannels > MAX_CHANNELS ? MAX_CHANNELS : maxChannels;
	pthread_mutex_unlock(&mx);
}

/* Closes every connection without callbacks. */
EXPORT void watch_cleanup (int32_t h)
{
	pthread_mutex_lock(&mx);
	if (validHandle(h)) {
		drop(h);
		memset(handles[h].ch, 0, sizeof handles[h].ch);
		handles[h].maxChannels = 0;
	}
	pthread_mutex_unlock(&mx);
}

EXPORT void watch_registerCallback (int32_t h, int32_t type, LISTENER fn)
{
	pthread_mutex_lock(&mx);
	if (validHandle(h) && type >= 0 && type < MAX_LISTENER) handles[h].cb[type] = fn;
	pthread_mutex_unlock(&mx);
}

EXPORT int32_t watch_connect (int32_t h, const uint16_t *siteName, const uint16_t *siteAddress,
	const uint16_t *userName, const uint16_t *userPassword, int32_t port, int32_t isPasswordEncrypted,
	void *attachment)
{
	(void) userName; (void) userPassword; (void) isPasswordEncrypted;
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
			const uint16_t *site = wlen(siteName) ? siteName : host;
			for (size_t k = 0; k < 31 && site[k]; k++) c->site[k] = site[k];
			c->port = (uint16_t) port;
			c->attachment = attachment;
			for (int i = 0; i < CAMERAS; i++) { c->streams[i] = 1; c->zoom[i] = 1; }
			c->state = CONNECTING;
			PARAMW_ONCONNECTED *p = calloc(1, sizeof *p);
			p->_camcount = CAMERAS; p->_alarmcnt = ALARM_INS; p->_audiocnt = AUDIO_INS;
			post(h, ON_CONNECTED_WATCH, ch, (uintptr_t) ch, p, CONNECTED);
		}
	}
	pthread_mutex_unlock(&mx);
	return ch;
}

EXPORT void watch_disconnect (int32_t h, int32_t ch)
{
	pthread_mutex_lock(&mx);
	if (validHandle(h) && ch >= 0 && ch < handles[h].maxChannels) {
		CONN *c = &handles[h].ch[ch];
		if (c->state != IDLE && !c->closing) {
			c->closing = true;
			PARAM_DISCONNECT *p = calloc(1, sizeof *p);
			p->_reason = 0;
			p->_attachment = c->attachment;
			post(h, ON_DISCONNECTED_WATCH, ch, (uintptr_t) ch, p, IDLE);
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

EXPORT bool watch_isConnecting (int32_t h, int32_t ch) { return stateOf(h, ch) == CONNECTING; }
EXPORT bool watch_isConnected (int32_t h, int32_t ch) { return stateOf(h, ch) == CONNECTED; }
EXPORT bool watch_isConnectedIDR (int32_t h, int32_t ch) { (void) h; (void) ch; return false; }

EXPORT bool watch_setCameraList (int32_t h, int32_t ch, const uint8_t *cameras, int32_t length)
{
	uint8_t on[CAMERAS];
	bool rc = false;
	pthread_mutex_lock(&mx);
	if (conn(h, ch) && (rc = flagsToFlags(cameras, length, on))) setLive(h, ch, on);
	pthread_mutex_unlock(&mx);
	return rc;
}

EXPORT bool watch_setCameraList_v2 (int32_t h, int32_t ch, const uint8_t *cameras, int32_t length)
{
	uint8_t on[CAMERAS];
	bool rc = false;
	pthread_mutex_lock(&mx);
	if (conn(h, ch) && (rc = listToFlags(cameras, length, on))) setLive(h, ch, on);
	pthread_mutex_unlock(&mx);
	return rc;
}

/* One stream mask per camera; a live camera whose mask changes sends its new key frames. */
EXPORT bool watch_setStreamSet (int32_t h, int32_t ch, const uint8_t *streams, int32_t length)
{
	bool rc = false;
	pthread_mutex_lock(&mx);
	CONN *c = conn(h, ch);
	if (c && length <= CAMERAS) {
		rc = true;
		for (int i = 0; i < length; i++) rc = rc && streams[i] < (1 << STREAMS);
		for (int i = 0; rc && i < CAMERAS; i++) {
			uint8_t mask = i < length ? streams[i] : 0;
			bool changed = c->streams[i] != mask;
			c->streams[i] = mask;
			if (changed && c->live[i]) postVideo(h, ch, i);
		}
	}
	pthread_mutex_unlock(&mx);
	return rc;
}

EXPORT bool watch_getStreamSet (int32_t h, int32_t ch, uint8_t *streams, int32_t length)
{
	bool rc = false;
	pthread_mutex_lock(&mx);
	CONN *c = conn(h, ch);
	if (c && streams && length >= 0) {
		for (int i = 0; i < length; i++) streams[i] = i < CAMERAS ? c->streams[i] : 0;
		rc = true;
	}
	pthread_mutex_unlock(&mx);
	return rc;
}

EXPORT void watch_sendRequestCheck (int32_t h, int32_t ch)
{
	pthread_mutex_lock(&mx);
	CONN *c = conn(h, ch);
	if (c) {
		WATCH_NETSTATUS *s = malloc(sizeof *s);
		fillStatus(c, s);
		post(h, ON_STATUS_LOADED, ch, (uintptr_t) ch, s, -1);
	}
	pthread_mutex_unlock(&mx);
}

EXPORT bool watch_getStatus (int32_t h, int32_t ch, WATCH_NETSTATUS *status)
{
	bool rc = false;
	pthread_mutex_lock(&mx);
	CONN *c = conn(h, ch);
	if (c && status && status->_dwSize > sizeof status->_dwSize) {
		WATCH_NETSTATUS s;
		fillStatus(c, &s);
		uint32_t size = status->_dwSize < sizeof s ? status->_dwSize : (uint32_t) sizeof s;
		memcpy((uint8_t *) status + sizeof s._dwSize, (uint8_t *) &s + sizeof s._dwSize, size - sizeof s._dwSize);
		rc = true;
	}
	pthread_mutex_unlock(&mx);
	return rc;
}

/////////////////////////////////////////////////////////////////////////////

EXPORT bool watch_startupAudio (int32_t maxChannel, void *hwnd)
{
	(void) maxChannel; (void) hwnd;
	pthread_mutex_lock(&mx);
	audioStarted = true;
	pthread_mutex_unlock(&mx);
	return true;
}

EXPORT void watch_cleanupAudio (void)
{
	pthread_mutex_lock(&mx);
	audioStarted = false;
	pthread_mutex_unlock(&mx);
}

EXPORT bool watch_setAudioList (int32_t h, int32_t ch, const uint8_t *audios, int32_t length)
{
	uint8_t on[CAMERAS];
	bool rc = false;
	pthread_mutex_lock(&mx);
	if (conn(h, ch) && (rc = flagsToFlags(audios, length, on))) setAudio(h, ch, on);
	pthread_mutex_unlock(&mx);
	return rc;
}

EXPORT bool watch_setAudioList_v2 (int32_t h, int32_t ch, const uint8_t *audios, int32_t length)
{
	uint8_t on[CAMERAS];
	bool rc = false;
	pthread_mutex_lock(&mx);
	if (conn(h, ch) && (rc = listToFlags(audios, length, on))) setAudio(h, ch, on);
	pthread_mutex_unlock(&mx);
	return rc;
}

/* Opens the audio output (the speaker of camera `deviceId`) for sending; the result comes back as
 * ON_AUDIO_OUT_OPEN_RESULT. Refused without watch_startupAudio or for a camera that is not there. */
EXPORT bool watch_requestDeviceAudioOutOpen (int32_t h, int32_t ch, int32_t deviceId)
{
	bool rc = false;
	pthread_mutex_lock(&mx);
	CONN *c = conn(h, ch);
	if (c) {
		bool ok = audioStarted && deviceId >= 0 && deviceId < CAMERAS;
		if (ok) c->audioOut[deviceId] = 1;
		PARAMW_AUDIOINFO *p = calloc(1, sizeof *p);
		p->_channel = deviceId; p->_formatTag = 1; p->_channels = 1; p->_samplesPerSec = 8000; p->_bitsPerSample = 16;
		post(h, ON_AUDIO_OUT_OPEN_RESULT, ch, ((uintptr_t) ok << 16) | ((uint32_t) deviceId & 0xFFFF), p, -1);
		rc = true;
	}
	pthread_mutex_unlock(&mx);
	return rc;
}

EXPORT bool watch_requestDeviceAudioOutClose (int32_t h, int32_t ch, int32_t deviceId)
{
	bool rc = false;
	pthread_mutex_lock(&mx);
	CONN *c = conn(h, ch);
	if (c && deviceId >= 0 && deviceId < CAMERAS && c->audioOut[deviceId]) {
		c->audioOut[deviceId] = 0;
		post(h, ON_AUDIO_STREAM_CLOSED, ch, (uintptr_t) deviceId, NULL, -1);
		rc = true;
	}
	pthread_mutex_unlock(&mx);
	return rc;
}

EXPORT bool watch_enableMic (int32_t h, int32_t ch, int32_t enable, int32_t camera)
{
	bool rc = false;
	pthread_mutex_lock(&mx);
	CONN *c = conn(h, ch);
	if (c && camera >= 0 && camera < CAMERAS) { c->mic[camera] = enable != 0; rc = true; }
	pthread_mutex_unlock(&mx);
	return rc;
}

EXPORT bool watch_disableSpeaker (int32_t h, int32_t ch, int32_t camera)
{
	bool rc = false;
	pthread_mutex_lock(&mx);
	CONN *c = conn(h, ch);
	if (c && camera >= 0 && camera < CAMERAS) { c->audio[camera] = 0; rc = true; }
	pthread_mutex_unlock(&mx);
	return rc;
}

/* Plays (accepts) an audio frame of a camera whose audio is on. */
EXPORT bool watch_playAudioFrame (int32_t h, int32_t ch, const PARAMWS_FRAMEINFO *frame)
{
	bool rc = false;
	pthread_mutex_lock(&mx);
	CONN *c = conn(h, ch);
	rc = c && frame && frame->_frameType == FRAME_WIS_AUDIO && frame->_hostcamera < CAMERAS && c->audio[frame->_hostcamera];
	pthread_mutex_unlock(&mx);
	return rc;
}

EXPORT bool watch_sendCapturedAudio (int32_t h, int32_t ch, const void *capturedAudio, int32_t camera)
{
	bool rc = false;
	pthread_mutex_lock(&mx);
	CONN *c = conn(h, ch);
	rc = c && capturedAudio && camera >= 0 && camera < CAMERAS && c->mic[camera];
	pthread_mutex_unlock(&mx);
	return rc;
}

/* Accepts audio for an opened audio output. */
EXPORT bool watch_sendRawAudio (int32_t h, int32_t ch, int32_t deviceId, const uint8_t *data, int32_t length)
{
	bool rc = false;
	pthread_mutex_lock(&mx);
	CONN *c = conn(h, ch);
	rc = c && data && length > 0 && deviceId >= 0 && deviceId < CAMERAS && c->audioOut[deviceId];
	pthread_mutex_unlock(&mx);
	return rc;
}

/////////////////////////////////////////////////////////////////////////////

EXPORT bool watch_getUsePTZ (int32_t h, int32_t ch, int32_t camera)
{
	pthread_mutex_lock(&mx);
	bool rc = conn(h, ch) && camera >= 0 && camera < 2;
	pthread_mutex_unlock(&mx);
	return rc;
}

EXPORT bool watch_needPtzPreset (int32_t h, int32_t ch, int32_t camera) { return watch_getUsePTZ(h, ch, camera); }

EXPORT bool watch_setPtz (int32_t h, int32_t ch, const PARAMW_PTZCOMMAND *cmd)
{
	bool rc = false;
	pthread_mutex_lock(&mx);
	CONN *c = conn(h, ch);
	if (c && cmd && cmd->_camera < 2 && cmd->_command >= 1 && cmd->_command <= 6) {
		int cam = cmd->_camera, n = cmd->_argument;
		switch (cmd->_command) {
		case 1: c->pan[cam] -= n; break;
		case 2: c->pan[cam] += n; break;
		case 3: c->tilt[cam] -= n; break;
		case 4: c->tilt[cam] += n; break;
		case 5: c->zoom[cam] = c->zoom[cam] + n > 8 ? 8 : c->zoom[cam] + n; break;
		case 6: c->zoom[cam] = c->zoom[cam] - n < 1 ? 1 : c->zoom[cam] - n; break;
		}
		if (c->live[cam]) postVideo(h, ch, cam);
		rc = true;
	}
	pthread_mutex_unlock(&mx);
	return rc;
}

/* Switches an alarm output of the recorder (the host's .alarmout file). */
EXPORT bool watch_setAlarmOut (int32_t h, int32_t ch, int32_t alarmId, int32_t on)
{
	bool rc = false;
	pthread_mutex_lock(&mx);
	CONN *c = conn(h, ch);
	if (c && alarmId >= 0 && alarmId < ALARM_OUTS) {
		char path[512];
		uint8_t states[ALARM_OUTS] = { 0 };
		alarmPath(c->host, path, sizeof path);
		FILE *f = fopen(path, "rb");
		if (f) { if (fread(states, 1, ALARM_OUTS, f) != ALARM_OUTS) memset(states, 0, sizeof states); fclose(f); }
		states[alarmId] = on != 0;
		if ((f = fopen(path, "wb"))) { rc = fwrite(states, 1, ALARM_OUTS, f) == ALARM_OUTS; fclose(f); }
	}
	pthread_mutex_unlock(&mx);
	return rc;
}

EXPORT int32_t watch_checkAuthority (int32_t h, int32_t ch)
{
	pthread_mutex_lock(&mx);
	int32_t rc = conn(h, ch) ? 0x0F : 0;
	pthread_mutex_unlock(&mx);
	return rc;
}

EXPORT bool watch_checkG2Authority (int32_t h, int32_t ch, int32_t authority)
{
	(void) authority;
	return watch_checkAuthority(h, ch) != 0;
}

EXPORT bool watch_isAuthorityCovertView (int32_t h, int32_t ch) { return watch_checkAuthority(h, ch) != 0; }

/////////////////////////////////////////////////////////////////////////////

static bool putValue (void *target, uint32_t size, const void *value, uint32_t valueSize)
{
	if (!target || size < valueSize) return false;
	memcpy(target, value, valueSize);
	return true;
}

static bool putText (void *target, uint32_t size, const char *text)
{
	if (!target || size <= strlen(text)) return false;
	memcpy(target, text, strlen(text) + 1);
	return true;
}

/* Query ids: PRODUCT_INFO.QUERY_* (WPROD_QUERY). */
EXPORT bool watch_getProductInfo (int32_t h, int32_t ch, int32_t query, void *target, uint32_t size)
{
	pthread_mutex_lock(&mx);
	CONN *c = conn(h, ch);
	uint16_t port = c ? c->port : 0;
	pthread_mutex_unlock(&mx);
	if (!c) return false;
	uint8_t b;
	uint32_t id = 0x5354;
	switch (query) {
	case 1: b = CAMERAS; break;
	case 2: b = ALARM_INS; break;
	case 3: b = ALARM_OUTS; break;
	case 5: b = AUDIO_INS; break;
	case 6: b = AUDIO_OUTS; break;
	case 40: b = STREAMS; break;
	case 24: case 25: case 26: case 27: case 36: case 38: case 41: b = 1; break;
	case 28: case 29: case 30: case 31: return putValue(target, size, &port, sizeof port);
	case 32: return putValue(target, size, &id, sizeof id);
	case 21: return putText(target, size, "02:00:00:00:00:01");
	case 22: return putText(target, size, "standin");
	case 23: return putText(target, size, "1.0.0");
	default: return false;
	}
	return putValue(target, size, &b, 1);
}

EXPORT bool watch_getMultiStreamInfo (int32_t h, int32_t ch, int32_t camera, int32_t streamId, PARAMW_MULTISTREAMINFO *msi)
{
	pthread_mutex_lock(&mx);
	bool rc = conn(h, ch) && msi && camera >= 0 && camera < CAMERAS && streamId >= 0 && streamId < STREAMS;
	pthread_mutex_unlock(&mx);
	if (rc) {
		msi->_resolution = (uint32_t) streamW[streamId] << 16 | (uint32_t) streamH[streamId];
		msi->_fps = (uint16_t) streamFps[streamId];
		msi->_bitrate = (uint32_t) (streamW[streamId] * streamH[streamId] * 32 * streamFps[streamId]);
		msi->_codec = 0;
	}
	return rc;
}

/* The stand-in's frames carry no header: the picture starts at the data. */
EXPORT int32_t watch_getFrameDataOffset (int32_t h, int32_t ch, const void *videoData)
{
	(void) h; (void) ch; (void) videoData;
	return 0;
}
