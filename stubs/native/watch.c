/*
 * Stand-in for taldetecWatchWin64.dll (the taldetec live-watch library): the functions of
 * sdk/src/Watch.cs that the Watch class calls. No network: connecting to the host named in the
 * call (siteAddress, or siteName when the address is empty; an empty host is refused) opens a
 * simulated recorder, and every answer comes from that connection's state.
 *
 * Recorder: 4 cameras ("Camera 1".."Camera 4"), 4 alarm inputs, 2 alarm outputs, 4 audio inputs,
 *   1 audio output, 2 streams (stream 0 64x48 at 30 fps, stream 1 32x24 at 15 fps). Cameras 0 and 1
 *   have PTZ (and need presets). Product id 0x5354, build "standin", version "1.0.0", MAC
 *   "02:00:00:00:00:01", unified port (every service port is the port of the connect call),
 *   audio through watch; there is no IDR device. Authorities follow the user of the connect call:
 *   "admin" has every one (watch_checkAuthority 0x0F, remote audio, covert view), others none.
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
 * Handles, channels and callbacks: standin_dispatch.h; the recorder: standin_recorder.h.
 */
#include <stdbool.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define EXPORT __attribute__((visibility("default")))

enum { KINDS = 21 };
enum { ON_CONNECTED_WATCH = 0, ON_DISCONNECTED_WATCH = 1, ON_FRAME_LOADED = 2, ON_STATUS_LOADED = 4,
       ON_AUDIO_OUT_OPEN_RESULT = 15, ON_AUDIO_STREAM_CLOSED = 17 };
enum { FRAME_I = 0, FRAME_WIS_AUDIO = 8 };

typedef struct { uint16_t _camcount, _alarmcnt, _audiocnt, _dummy; } PARAMW_ONCONNECTED;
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

#include "standin_recorder.h"

typedef struct {
	int state; bool closing; void *attachment;
	char host[HOST_LEN]; uint16_t site[32]; uint16_t port; int authority;
	uint8_t live[CAMERAS], streams[CAMERAS], audio[CAMERAS], audioOut[CAMERAS], mic[CAMERAS];
	int pan[CAMERAS], tilt[CAMERAS], zoom[CAMERAS];
} CONN;

#include "standin_dispatch.h"

static bool audioStarted;
static const int streamW[STREAMS] = { 64, 32 }, streamH[STREAMS] = { 48, 24 }, streamFps[STREAMS] = { 30, 15 };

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

/* Sets the live (or audio) on/off flags from one byte per camera or (numbered) the camera numbers
 * that are on; a camera switched on sends its key frames (or an audio frame). */
static bool setCameras (int h, int ch, const uint8_t *list, int length, bool numbered, bool audio)
{
	uint8_t on[CAMERAS];
	bool rc = false;
	pthread_mutex_lock(&mx);
	CONN *c = conn(h, ch);
	if (c && (rc = numbered ? listToFlags(list, length, on) : flagsToFlags(list, length, on)))
		for (int i = 0; i < CAMERAS; i++) {
			uint8_t *flag = audio ? &c->audio[i] : &c->live[i];
			bool was = *flag;
			*flag = on[i];
			if (*flag && !was) { if (audio) postAudio(h, ch, i); else postVideo(h, ch, i); }
		}
	pthread_mutex_unlock(&mx);
	return rc;
}

/////////////////////////////////////////////////////////////////////////////

EXPORT int32_t watch_initialize (void) { return moduleNew(); }
EXPORT void watch_finalize (int32_t h) { moduleFree(h); }
EXPORT void watch_startup (int32_t h, int32_t maxChannels) { moduleStartup(h, maxChannels); }
/* Closes every connection without callbacks. */
EXPORT void watch_cleanup (int32_t h) { moduleCleanup(h); }
EXPORT void watch_registerCallback (int32_t h, int32_t type, LISTENER fn) { moduleRegister(h, type, fn); }

EXPORT int32_t watch_connect (int32_t h, const uint16_t *siteName, const uint16_t *siteAddress,
	const uint16_t *userName, const uint16_t *userPassword, int32_t port, int32_t isPasswordEncrypted,
	void *attachment)
{
	(void) userPassword; (void) isPasswordEncrypted;
	char host[HOST_LEN];
	int ch = -1;
	pthread_mutex_lock(&mx);
	if (hostOf(siteName, siteAddress, host) && (ch = channelOpen(h, attachment)) >= 0) {
		CONN *c = &handles[h].ch[ch];
		memcpy(c->host, host, sizeof host);
		const uint16_t *site = u16len(siteName) ? siteName : siteAddress;
		for (size_t k = 0; k < 31 && site[k]; k++) c->site[k] = site[k];
		c->port = (uint16_t) port;
		c->authority = u16eq(userName, (const uint16_t *) u"admin") ? 0x0F : 0;
		for (int i = 0; i < CAMERAS; i++) { c->streams[i] = 1; c->zoom[i] = 1; }
		PARAMW_ONCONNECTED *p = calloc(1, sizeof *p);
		p->_camcount = CAMERAS; p->_alarmcnt = ALARM_INS; p->_audiocnt = AUDIO_INS;
		post(h, ON_CONNECTED_WATCH, ch, (uintptr_t) ch, p, CONNECTED);
	}
	pthread_mutex_unlock(&mx);
	return ch;
}

EXPORT void watch_disconnect (int32_t h, int32_t ch) { channelClose(h, ch, ON_DISCONNECTED_WATCH); }
EXPORT bool watch_isConnecting (int32_t h, int32_t ch) { return stateOf(h, ch) == CONNECTING; }
EXPORT bool watch_isConnected (int32_t h, int32_t ch) { return stateOf(h, ch) == CONNECTED; }
EXPORT bool watch_isConnectedIDR (int32_t h, int32_t ch) { (void) h; (void) ch; return false; }

EXPORT bool watch_setCameraList (int32_t h, int32_t ch, const uint8_t *cameras, int32_t length)
{
	return setCameras(h, ch, cameras, length, false, false);
}

EXPORT bool watch_setCameraList_v2 (int32_t h, int32_t ch, const uint8_t *cameras, int32_t length)
{
	return setCameras(h, ch, cameras, length, true, false);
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
	return setCameras(h, ch, audios, length, false, true);
}

EXPORT bool watch_setAudioList_v2 (int32_t h, int32_t ch, const uint8_t *audios, int32_t length)
{
	return setCameras(h, ch, audios, length, true, true);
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
		uint8_t states[ALARM_OUTS];
		readAlarmOuts(c->host, states);
		states[alarmId] = on != 0;
		alarmPath(c->host, path, sizeof path);
		FILE *f = fopen(path, "wb");
		if (f) { rc = fwrite(states, 1, ALARM_OUTS, f) == ALARM_OUTS; fclose(f); }
	}
	pthread_mutex_unlock(&mx);
	return rc;
}

EXPORT int32_t watch_checkAuthority (int32_t h, int32_t ch)
{
	pthread_mutex_lock(&mx);
	CONN *c = conn(h, ch);
	int32_t rc = c ? c->authority : 0;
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

/* Query ids: PRODUCT_INFO.QUERY_* (WPROD_QUERY). */
EXPORT bool watch_getProductInfo (int32_t h, int32_t ch, int32_t query, void *target, uint32_t size)
{
	pthread_mutex_lock(&mx);
	CONN *c = conn(h, ch);
	uint16_t port = c ? c->port : 0;
	pthread_mutex_unlock(&mx);
	return c && productInfo(query, port, true, target, size);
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
