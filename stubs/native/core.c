/*
 * Stand-in for PKCore.dll (the privacy keeper core library): every function that
 * solnevo.helpers/src/Core.cs and App/src/PainterD3D9.cs declare. bool is one byte; strings
 * are UTF-16 (uint16_t); SPOT, SCOPE, RECT_F, PARAM_BINARY_FRAME, SCOPE_LIST, PARAM_CHANNEL_SET,
 * ROLLBACK_INFO, PARAMD_PICTURE and FONT follow the C# structs; TIME64 is the ordered encoding of
 * foundation.c; spots are ordered as common_compareSpots orders them.
 *
 * DATA CONTEXT (kept in memory, one lock)
 *   Channels by camera number (0..255), each with its frames (spot, FRAME_TYPE) kept in spot order
 *   (a frame with a spot already there is refused), a reversed flag, a pool of objects (name,
 *   masks by frame index) and the object index: the ordered list of the pool's objects that the
 *   program numbers oidx. Object names are unique in a channel's pool; AddObject of a name already
 *   in the index is refused, of a name only in the pool takes that object back. ClearObjectIndices
 *   empties the index (the pool keeps its objects and masks); DeleteObject drops the object.
 *   Key frames are I frames, and X2 frames too (always in GoPs, with xAsKey in the key look-ups);
 *   a GoP is a key frame and the frames up to the next one; frames before the first key frame
 *   belong to no GoP (-1). A mask is a RECT_F in the frame's own coordinates scaled to 0..1
 *   (0,0 top left; 1,1 bottom right); it is valid when right > left and bottom > top; a frame
 *   without one has the empty mask. Look-ups give -1 (index) or 255 (FRAME_TYPE.INVALID) when
 *   there is nothing. The current channel is the first channel pushed or set, until set.
 *   Channel handles (ChannelOperationBegin) and object handles (AddObject) are this library's own
 *   pointers, valid until the channel or object is dropped.
 *
 * VIDEO SAVER (StartSaveVideo .. StopSaveVideo; one at a time)
 *   A thread drives the clip through the functions registered with VideoSaverSetFn*:
 *   status INITIALIZE(3); RequestScope(begin, end, cameras) and up to 3 s for the scope list
 *   (VideoSaverCallbackClipCopyScopesLoaded), which CallbackOnSelectScope narrows to one scope (a
 *   refusal stops as CANCELED; no list keeps the given scope); SetScope, SetCameraList (rollback
 *   to the scope's begin, camera index 0), SetLoadSerializedFrame(true); the output file is
 *   created (failure: stop ERROR/HEADER); status START(4), HEADER(5), CONTENT(6); First, then
 *   LoadFrames. Serialized frames (VideoSaverCallbackFrameLoaded) are the storage stand-in's
 *   "FRM " payload: u64 time, u32 segment, u32 tick, u8 camera, u8 key, u16 width, u16 height,
 *   u16 0, u32 size, then size bytes of 32-bit BGRA pixels, width*height, top row first. A frame
 *   of a chosen camera inside the scope, later than the camera's last written frame, gets the
 *   data context's masks of its frame (the indexed objects' valid masks at the frame index of its
 *   spot; on a reversed channel everything outside them) and the privacy zones given for its
 *   camera burnt in as opaque black fills, and is written. The first frame past the scope's end
 *   ends the save (Pause, NotifyEnd), as does the end of play: status FOOTER(7), progress 100,
 *   stop COMPLETED (FAILED_TO_GET_IMAGES when nothing was written). No frame for 10 s while not
 *   paused also stops as FAILED_TO_GET_IMAGES; a failed write stops as ERROR/BODY.
 *   Progress: percent of the scope's time span reached, and bytes / seconds written.
 *   PauseSaveVideo calls Pause, ResumeSaveVideo calls LoadFrames. CancelSaveVideo stops at once
 *   (Pause, stop request AGENT_QUERY (2), stop CANCELED); the file written so far stays until
 *   StopSaveVideo. StopSaveVideo(discard) ends the thread, closes the output, removes every file
 *   of this save when discard is set, and reports CLEANUP(8) then DONE(2).
 *   Stop reasons: COMPLETED 1, CANCELED 2, FAILED_TO_GET_IMAGES 4, ERROR 5, STORAGE_LIMIT 7;
 *   stop errors: NO_ERROR 0, HEADER 1, BODY 4, FOOTER 5 (SAVE_VIDEO_STOP_REASON/_ERROR in SAVE_VIDEO.cs).
 *
 * OUTPUT CONTAINER (little-endian)
 *   "PKVIDEO1", u32 part (0, 1, ...), i32 codec, u32 resolution, i32 selected camera,
 *   u32 n + UTF-8 OSD watermark, u32 n + UTF-8 service OSD watermark; then per frame
 *   "FRAM", u8 camera, u8 key, u16 width, u16 height, u16 0, u64 time, u32 segment, u32 tick,
 *   u32 size, size bytes of BGRA pixels (masks burnt in); then "END ", u32 frames in the file.
 *   With FileLimit, a file holds at most MaxFileSize MiB (at least one frame): with FileSplit the
 *   save goes on in "<path stem>_<k>.<ext>" (k = 1, 2, ...), without it it stops as STORAGE_LIMIT.
 *
 * OPTION TABLES (SAVE_VIDEO_OPTION_TYPE)
 *   descriptions: 0 codec: 1 MJPEG, 2 MPEG-4, 3 H.264, 4 H.265, 5 Xvid, 6 H.263, 7 Uncompressed;
 *   1 codec base: 0 Baseline, 1 Main, 2 High;
 *   2 resolution (width << 16 | height): 0 Original, 640x480, 1280x720, 1920x1080;
 *   3 aspect ratio: 0 Original, 1 4:3, 2 16:9.
 *   ranges: 0 bitrate 256..16384 kbps, 1 key frame interval 1..300, 2 quality 1..100,
 *   3 file size per codec 1..7: 1..4096 MiB (none for other codecs).
 *
 * OTHERS
 *   DirectoryFreeSpace: statvfs's available bytes, at most 0xFFFFFFFF, 0 when unknown.
 *   HighPrecisionByteSizeFormattedString: "<n> B" below 1 KB, else two decimals in KB/MB/GB/TB
 *   (1024 steps). CheckLicenseWibuKey: there is no dongle here, so no licence: always false.
 *   CheckCurrentTime: the system clock as local time (TIME64); result 3 (OVER_THE_EXPIRING_TIME)
 *   when a valid expiring time is not later than it, else 0.
 *
 * PAINTER
 *   Painters, textures (32-bit BGRA memory buffers, top row first), surfaces and fonts by id
 *   (0, 1, ...). Rectangles are texture pixels unless named UV (0..1). DrawImage scales the
 *   picture's src rectangle onto dst (format 0: I420 planes data[0..2], BT.601 limited range;
 *   1: packed BGRA in data[0]); DrawTexture scales texture onto texture (overlay: blended by the
 *   source alpha); FillRect fills rect within roi; MosaicRect averages 8x8 blocks of rect within
 *   roi; DrawRect draws the outline lineWidth wide; text is measured as cells of height/2 x height
 *   per character and drawn as one filled cell per visible character; SaveTexture copies the
 *   texture into the capture texture and writes it as a 32-bit BMP. Available texture memory is
 *   256 MiB less the textures' bytes.
 */
#define _GNU_SOURCE
#include <math.h>
#include <pthread.h>
#include <stdbool.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/statvfs.h>
#include <time.h>
#include <unistd.h>

#include "standin_text.h"
#include "standin_time.h"

#define EXPORT __attribute__((visibility("default")))

#define FT_I 0
#define FT_X2 3
#define FT_INVALID 255

typedef struct { float l, t, r, b; } RECT_F;
typedef struct { int32_t l, t, r, b; } RECT;
typedef struct { int32_t cx, cy; } SIZE;
typedef struct { int32_t x, y; } POINT;
typedef struct { uint32_t value; } COLOR;	/* ARGB */
typedef struct { void *data[4]; uint32_t linesize[4]; } PARAMD_PICTURE;
#pragma pack(push, 1)
typedef struct { const uint16_t *face; int32_t height, weight, quality; } FONT;
#pragma pack(pop)
typedef struct { void *buf; int32_t len; int32_t display; } PARAM_BINARY_FRAME;
typedef struct { uint32_t count; SCOPE *scopes; } SCOPE_LIST;
typedef struct { int32_t count; int32_t *channels; } PARAM_CHANNEL_SET;
typedef struct { SPOT spot; int32_t cameraIndex; } ROLLBACK_INFO;
typedef struct {
	int32_t codec, codecBase; uint32_t resolution; int32_t aspectRatio, interpolation, bitrate, keyInterval, quality,
		maxFileSize, fileSplit, fileLimit, includeAudio, usePreview; void *parentHandle;
} PARAM_SAVE_VIDEO;

/* ---- shared helpers ---- */
static uint16_t *u16dup(const uint16_t *s)
{
	if (!s) s = (const uint16_t *)u"";
	size_t n = u16len(s);
	uint16_t *d = malloc((n + 1) * 2);
	memcpy(d, s, (n + 1) * 2);
	return d;
}
static bool rect_valid(const RECT_F *r) { return r->r > r->l && r->b > r->t; }

/* ======================================================================== data context */

typedef struct { SPOT spot; uint8_t type; } DC_FRAME;
typedef struct { RECT_F rect; bool reversed; } DC_MASK;
typedef struct { uint16_t *name; DC_MASK *masks; int nmasks; } DC_OBJECT;
typedef struct {
	int ch; bool reversed;
	DC_FRAME *frames; int nframes, capframes;
	int *keys; int nkeys; bool keysDirty;	/* frame indices of key frames (I and X2) */
	DC_OBJECT **pool; int npool;
	DC_OBJECT **index; int nindex;
} DC_CHANNEL;

static pthread_mutex_t g_dc = PTHREAD_MUTEX_INITIALIZER;
static DC_CHANNEL *g_chs[256];
static int g_current = -1;

static bool is_key(uint8_t type, bool xAsKey) { return type == FT_I || (xAsKey && type == FT_X2); }

static void obj_free(DC_OBJECT *o) { if (o) { free(o->name); free(o->masks); free(o); } }
static void ch_free(DC_CHANNEL *c)
{
	if (!c) return;
	for (int i = 0; i < c->npool; i++) obj_free(c->pool[i]);
	free(c->pool); free(c->index); free(c->frames); free(c->keys); free(c);
}
static DC_CHANNEL *ch_get(int ch) { return ch >= 0 && ch < 256 ? g_chs[ch] : NULL; }
static DC_CHANNEL *ch_make(int ch)
{
	if (ch < 0 || ch >= 256) return NULL;
	if (!g_chs[ch]) {
		g_chs[ch] = calloc(1, sizeof(DC_CHANNEL));
		g_chs[ch]->ch = ch;
		if (g_current < 0) g_current = ch;
	}
	return g_chs[ch];
}
static DC_CHANNEL *ch_of(void *pch)
{
	for (int i = 0; i < 256; i++) if (g_chs[i] && g_chs[i] == pch) return g_chs[i];
	return NULL;
}
static DC_OBJECT *obj_of(void *pobj)
{
	for (int i = 0; i < 256; i++)
		if (g_chs[i]) for (int k = 0; k < g_chs[i]->npool; k++) if (g_chs[i]->pool[k] == pobj) return g_chs[i]->pool[k];
	return NULL;
}
static void keys_update(DC_CHANNEL *c)
{
	if (!c->keysDirty && (c->keys || c->nframes == 0)) return;
	free(c->keys);
	c->keys = malloc(sizeof(int) * (c->nframes + 1));
	c->nkeys = 0;
	for (int i = 0; i < c->nframes; i++) if (is_key(c->frames[i].type, true)) c->keys[c->nkeys++] = i;
	c->keysDirty = false;
}
/* first frame with spot >= s */
static int lower_bound(DC_CHANNEL *c, const SPOT *s)
{
	int lo = 0, hi = c->nframes;
	while (lo < hi) { int m = (lo + hi) / 2; if (sp_cmp(&c->frames[m].spot, s) < 0) lo = m + 1; else hi = m; }
	return lo;
}
/* first frame with spot > s */
static int upper_bound(DC_CHANNEL *c, const SPOT *s)
{
	int lo = 0, hi = c->nframes;
	while (lo < hi) { int m = (lo + hi) / 2; if (sp_cmp(&c->frames[m].spot, s) <= 0) lo = m + 1; else hi = m; }
	return lo;
}
static int find_spot(DC_CHANNEL *c, const SPOT *s)
{
	int i = lower_bound(c, s);
	return i < c->nframes && sp_cmp(&c->frames[i].spot, s) == 0 ? i : -1;
}
static int key_at_or_before(DC_CHANNEL *c, int fidx, bool xAsKey)
{
	if (!c || fidx < 0 || fidx >= c->nframes) return -1;
	for (int i = fidx; i >= 0; i--) if (is_key(c->frames[i].type, xAsKey)) return i;
	return -1;
}
/* GoP of a frame: the last key frame at or before it */
static int gop_of(DC_CHANNEL *c, int fidx)
{
	if (!c || fidx < 0 || fidx >= c->nframes) return -1;
	keys_update(c);
	int lo = 0, hi = c->nkeys;	/* keys <= fidx */
	while (lo < hi) { int m = (lo + hi) / 2; if (c->keys[m] <= fidx) lo = m + 1; else hi = m; }
	return lo - 1;
}
static int gop_size(DC_CHANNEL *c, int g)
{
	keys_update(c);
	if (g < 0 || g >= c->nkeys) return -1;
	return (g + 1 < c->nkeys ? c->keys[g + 1] : c->nframes) - c->keys[g];
}
static DC_OBJECT *obj_by_name(DC_CHANNEL *c, const uint16_t *name)
{
	for (int i = 0; c && i < c->npool; i++) if (u16eq(c->pool[i]->name, name)) return c->pool[i];
	return NULL;
}
static int index_of(DC_CHANNEL *c, DC_OBJECT *o)
{
	for (int i = 0; i < c->nindex; i++) if (c->index[i] == o) return i;
	return -1;
}
static DC_OBJECT *obj_at(DC_CHANNEL *c, int oidx) { return c && oidx >= 0 && oidx < c->nindex ? c->index[oidx] : NULL; }
static void index_insert(DC_CHANNEL *c, DC_OBJECT *o, int at)
{
	c->index = realloc(c->index, sizeof(DC_OBJECT *) * (c->nindex + 1));
	if (at < 0 || at > c->nindex) at = c->nindex;
	memmove(&c->index[at + 1], &c->index[at], sizeof(DC_OBJECT *) * (c->nindex - at));
	c->index[at] = o;
	c->nindex++;
}
static bool mask_set(DC_OBJECT *o, int midx, const RECT_F *r, bool rev)
{
	if (!o || midx < 0 || !r) return false;
	if (midx >= o->nmasks) {
		o->masks = realloc(o->masks, sizeof(DC_MASK) * (midx + 1));
		memset(&o->masks[o->nmasks], 0, sizeof(DC_MASK) * (midx + 1 - o->nmasks));
		o->nmasks = midx + 1;
	}
	o->masks[midx].rect = *r;
	o->masks[midx].reversed = rev;
	return true;
}
static bool mask_get(DC_OBJECT *o, int midx, RECT_F *r)
{
	if (!o || midx < 0 || !r) return false;
	if (midx < o->nmasks) *r = o->masks[midx].rect;
	else memset(r, 0, sizeof *r);
	return true;
}
static bool mask_valid_at(DC_OBJECT *o, int i) { return i < o->nmasks && rect_valid(&o->masks[i].rect); }
static int mask_search(int ch, int oidx, int fidx, int dir, bool wantValid)
{
	DC_CHANNEL *c = ch_get(ch);
	DC_OBJECT *o = obj_at(c, oidx);
	if (!o) return -1;
	int n = c->nframes > 0 ? c->nframes : o->nmasks;
	for (int i = fidx + dir; i >= 0 && i < n; i += dir)
		if (mask_valid_at(o, i) == wantValid) return i;
	return -1;
}

#define DC_LOCK pthread_mutex_lock(&g_dc)
#define DC_UNLOCK pthread_mutex_unlock(&g_dc)
#define DC_RET(T, v) do { T r_ = (v); DC_UNLOCK; return r_; } while (0)

EXPORT void privacyKeeperDataContextReset(void)
{
	DC_LOCK;
	for (int i = 0; i < 256; i++) { ch_free(g_chs[i]); g_chs[i] = NULL; }
	g_current = -1;
	DC_UNLOCK;
}

EXPORT bool privacyKeeperDataContextPushFrame(int ch, const SPOT *spot, int type)
{
	if (!spot) return false;
	DC_LOCK;
	DC_CHANNEL *c = ch_make(ch);
	if (!c) DC_RET(bool, false);
	int at = lower_bound(c, spot);
	if (at < c->nframes && sp_cmp(&c->frames[at].spot, spot) == 0) DC_RET(bool, false);
	if (c->nframes == c->capframes) {
		c->capframes = c->capframes ? c->capframes * 2 : 256;
		c->frames = realloc(c->frames, sizeof(DC_FRAME) * c->capframes);
	}
	memmove(&c->frames[at + 1], &c->frames[at], sizeof(DC_FRAME) * (c->nframes - at));
	c->frames[at].spot = *spot;
	c->frames[at].type = (uint8_t)type;
	c->nframes++;
	c->keysDirty = true;
	DC_RET(bool, true);
}

EXPORT bool privacyKeeperDataContextBuildChannelInfoElement(int ch)
{
	DC_LOCK;
	DC_CHANNEL *c = ch_get(ch);
	if (c) keys_update(c);
	DC_RET(bool, c && c->nframes > 0);
}

EXPORT int privacyKeeperDataContextChannelSet(int *chs, int capacity)
{
	int n = 0;
	DC_LOCK;
	for (int i = 0; i < 256; i++) if (g_chs[i]) { if (chs && n < capacity) chs[n] = i; n++; }
	DC_RET(int, n);
}

EXPORT bool privacyKeeperDataContextSetChannelSet(const int *chs, int count)
{
	bool keep[256] = { false };
	for (int i = 0; i < count; i++) if (chs[i] >= 0 && chs[i] < 256) keep[chs[i]] = true;
	DC_LOCK;
	for (int i = 0; i < 256; i++) {
		if (!keep[i] && g_chs[i]) { ch_free(g_chs[i]); g_chs[i] = NULL; }
		if (keep[i]) ch_make(i);
	}
	if (g_current >= 0 && !g_chs[g_current]) g_current = -1;
	for (int i = 0; g_current < 0 && i < 256; i++) if (g_chs[i]) g_current = i;
	DC_RET(bool, true);
}

EXPORT int privacyKeeperDataContextCurrentChannel(void) { DC_LOCK; DC_RET(int, g_current); }

EXPORT bool privacyKeeperDataContextSetCurrentChannel(int ch)
{
	DC_LOCK;
	if (!ch_get(ch)) DC_RET(bool, false);
	g_current = ch;
	DC_RET(bool, true);
}

EXPORT bool privacyKeeperDataContextChannelReversed(int ch, bool *reversed)
{
	DC_LOCK;
	DC_CHANNEL *c = ch_get(ch);
	if (!c || !reversed) DC_RET(bool, false);
	*reversed = c->reversed;
	DC_RET(bool, true);
}

EXPORT bool privacyKeeperDataContextSetChannelReversed(int ch, bool reversed)
{
	DC_LOCK;
	DC_CHANNEL *c = ch_get(ch);
	if (!c) DC_RET(bool, false);
	c->reversed = reversed;
	DC_RET(bool, true);
}

EXPORT bool privacyKeeperDataContextAddObject(int ch, const uint16_t *name, bool index, void **pobj)
{
	DC_LOCK;
	DC_CHANNEL *c = ch_get(ch);
	if (!c || !name) DC_RET(bool, false);
	DC_OBJECT *o = obj_by_name(c, name);
	if (o) {
		if (index && index_of(c, o) >= 0) DC_RET(bool, false);
	} else {
		o = calloc(1, sizeof(DC_OBJECT));
		o->name = u16dup(name);
		c->pool = realloc(c->pool, sizeof(DC_OBJECT *) * (c->npool + 1));
		c->pool[c->npool++] = o;
	}
	if (index && index_of(c, o) < 0) index_insert(c, o, c->nindex);
	if (pobj) *pobj = o;
	DC_RET(bool, true);
}

EXPORT bool privacyKeeperDataContextDeleteObject(int ch, int oidx)
{
	DC_LOCK;
	DC_CHANNEL *c = ch_get(ch);
	DC_OBJECT *o = obj_at(c, oidx);
	if (!o) DC_RET(bool, false);
	memmove(&c->index[oidx], &c->index[oidx + 1], sizeof(DC_OBJECT *) * (c->nindex - oidx - 1));
	c->nindex--;
	for (int i = 0; i < c->npool; i++)
		if (c->pool[i] == o) { memmove(&c->pool[i], &c->pool[i + 1], sizeof(DC_OBJECT *) * (c->npool - i - 1)); c->npool--; break; }
	obj_free(o);
	DC_RET(bool, true);
}

EXPORT bool privacyKeeperDataContextRenameObject(int ch, int oidx, const uint16_t *name)
{
	DC_LOCK;
	DC_CHANNEL *c = ch_get(ch);
	DC_OBJECT *o = obj_at(c, oidx);
	if (!o || !name) DC_RET(bool, false);
	DC_OBJECT *other = obj_by_name(c, name);
	if (other && other != o) DC_RET(bool, false);
	free(o->name);
	o->name = u16dup(name);
	DC_RET(bool, true);
}

EXPORT int privacyKeeperDataContextFrameCount(int ch) { DC_LOCK; DC_CHANNEL *c = ch_get(ch); DC_RET(int, c ? c->nframes : 0); }

EXPORT int privacyKeeperDataContextKeyFrameCount(int ch)
{
	DC_LOCK;
	DC_CHANNEL *c = ch_get(ch);
	if (c) keys_update(c);
	DC_RET(int, c ? c->nkeys : 0);
}

EXPORT int privacyKeeperDataContextFrameTypeByIndex(int ch, int fidx)
{
	DC_LOCK;
	DC_CHANNEL *c = ch_get(ch);
	DC_RET(int, c && fidx >= 0 && fidx < c->nframes ? c->frames[fidx].type : FT_INVALID);
}

EXPORT int privacyKeeperDataContextFrameTypeBySpot(int ch, const SPOT *spot)
{
	DC_LOCK;
	DC_CHANNEL *c = ch_get(ch);
	int i = c && spot ? find_spot(c, spot) : -1;
	DC_RET(int, i >= 0 ? c->frames[i].type : FT_INVALID);
}

EXPORT int privacyKeeperDataContextFrameIndexBySpot(int ch, const SPOT *spot)
{
	DC_LOCK;
	DC_CHANNEL *c = ch_get(ch);
	DC_RET(int, c && spot ? find_spot(c, spot) : -1);
}

EXPORT int privacyKeeperDataContextLowerBoundIndexBySpot(int ch, const SPOT *spot)
{
	DC_LOCK;
	DC_CHANNEL *c = ch_get(ch);
	int i = c && spot ? lower_bound(c, spot) : -1;
	DC_RET(int, c && i < c->nframes ? i : -1);
}

EXPORT int privacyKeeperDataContextKeyFrameIndexByIndex(int ch, int fidx, bool xAsKey)
{
	DC_LOCK;
	DC_RET(int, key_at_or_before(ch_get(ch), fidx, xAsKey));
}

EXPORT int privacyKeeperDataContextKeyFrameIndexBySpot(int ch, const SPOT *spot, bool xAsKey)
{
	DC_LOCK;
	DC_CHANNEL *c = ch_get(ch);
	DC_RET(int, c && spot ? key_at_or_before(c, upper_bound(c, spot) - 1, xAsKey) : -1);
}

EXPORT int privacyKeeperDataContextKeyFrameIndexByGopIndex(int ch, int gidx)
{
	DC_LOCK;
	DC_CHANNEL *c = ch_get(ch);
	if (c) keys_update(c);
	DC_RET(int, c && gidx >= 0 && gidx < c->nkeys ? c->keys[gidx] : -1);
}

EXPORT bool privacyKeeperDataContextSpotByIndex(int ch, int fidx, SPOT *spot)
{
	DC_LOCK;
	DC_CHANNEL *c = ch_get(ch);
	if (!c || !spot || fidx < 0 || fidx >= c->nframes) DC_RET(bool, false);
	*spot = c->frames[fidx].spot;
	DC_RET(bool, true);
}

EXPORT int privacyKeeperDataContextGoPSizeByFrameIndex(int ch, int fidx)
{
	DC_LOCK;
	DC_CHANNEL *c = ch_get(ch);
	DC_RET(int, c ? gop_size(c, gop_of(c, fidx)) : -1);
}

EXPORT int privacyKeeperDataContextGoPSizeByGoPIndex(int ch, int gidx)
{
	DC_LOCK;
	DC_CHANNEL *c = ch_get(ch);
	DC_RET(int, c ? gop_size(c, gidx) : -1);
}

EXPORT int privacyKeeperDataContextGoPIndexByFrameIndex(int ch, int fidx)
{
	DC_LOCK;
	DC_RET(int, gop_of(ch_get(ch), fidx));
}

EXPORT bool privacyKeeperDataContextContainSpot(int ch, const SPOT *spot)
{
	DC_LOCK;
	DC_CHANNEL *c = ch_get(ch);
	DC_RET(bool, c && spot && find_spot(c, spot) >= 0);
}

EXPORT bool privacyKeeperDataContextContainsKeyFrameSpot(int ch, const SPOT *spot, bool xAsKey)
{
	DC_LOCK;
	DC_CHANNEL *c = ch_get(ch);
	int i = c && spot ? find_spot(c, spot) : -1;
	DC_RET(bool, i >= 0 && is_key(c->frames[i].type, xAsKey));
}

EXPORT bool privacyKeeperDataContextSetMaskByIndex(int ch, int oidx, int midx, const RECT_F *rect, bool reversed)
{
	DC_LOCK;
	DC_RET(bool, mask_set(obj_at(ch_get(ch), oidx), midx, rect, reversed));
}

EXPORT bool privacyKeeperDataContextSetMaskByObjectName(int ch, const uint16_t *name, int midx, const RECT_F *rect, bool reversed)
{
	DC_LOCK;
	DC_RET(bool, mask_set(obj_by_name(ch_get(ch), name), midx, rect, reversed));
}

EXPORT bool privacyKeeperDataContextMaskByIndex(int ch, int oidx, int midx, RECT_F *rect)
{
	DC_LOCK;
	DC_RET(bool, mask_get(obj_at(ch_get(ch), oidx), midx, rect));
}

EXPORT bool privacyKeeperDataContextMaskByObjectName(int ch, const uint16_t *name, int midx, RECT_F *rect)
{
	DC_LOCK;
	DC_RET(bool, mask_get(obj_by_name(ch_get(ch), name), midx, rect));
}

EXPORT bool privacyKeeperDataContextScopeToIndexRange(int ch, const SCOPE *scope, bool inclusion, int *first, int *last)
{
	DC_LOCK;
	DC_CHANNEL *c = ch_get(ch);
	if (!c || !scope || c->nframes == 0) DC_RET(bool, false);
	int b = scope->b.time == T_INVALID ? 0 : lower_bound(c, &scope->b);
	int e = scope->e.time == T_INVALID ? c->nframes - 1 : upper_bound(c, &scope->e) - 1;
	if (b >= c->nframes || e < 0 || b > e) DC_RET(bool, false);
	if (inclusion) { int k = key_at_or_before(c, b, true); if (k >= 0) b = k; }
	*first = b;
	*last = e;
	DC_RET(bool, true);
}

EXPORT bool privacyKeeperDataContextTimeRangeToScope(const int *chs, int count, uint64_t begin, uint64_t end, bool keyConsiderence, SCOPE *scope)
{
	bool found = false;
	DC_LOCK;
	for (int k = 0; k < count; k++) {
		DC_CHANNEL *c = ch_get(chs[k]);
		if (!c) continue;
		int b = 0, e = c->nframes - 1;
		while (b < c->nframes && begin != T_INVALID && c->frames[b].spot.time < begin) b++;
		while (e >= 0 && end != T_INVALID && c->frames[e].spot.time > end) e--;
		if (b > e) continue;
		if (keyConsiderence) { int kk = key_at_or_before(c, b, true); if (kk >= 0) b = kk; }
		if (!found || sp_cmp(&c->frames[b].spot, &scope->b) < 0) scope->b = c->frames[b].spot;
		if (!found || sp_cmp(&c->frames[e].spot, &scope->e) > 0) scope->e = c->frames[e].spot;
		found = true;
	}
	DC_RET(bool, found);
}

EXPORT void *privacyKeeperDataContextChannelOperationBegin(int ch) { DC_LOCK; DC_RET(void *, ch_get(ch)); }

EXPORT bool privacyKeeperDataContextChannelOperationEnd(void *pch) { DC_LOCK; DC_RET(bool, ch_of(pch) != NULL); }

EXPORT bool privacyKeeperDataContextChannelOperationAppendObjectIndex(void *pch, const uint16_t *name, int oidx)
{
	DC_LOCK;
	DC_CHANNEL *c = ch_of(pch);
	DC_OBJECT *o = obj_by_name(c, name);
	if (!o || index_of(c, o) >= 0) DC_RET(bool, false);
	index_insert(c, o, oidx);
	DC_RET(bool, true);
}

EXPORT bool privacyKeeperDataContextChannelOperationClearObjectIndices(void *pch)
{
	DC_LOCK;
	DC_CHANNEL *c = ch_of(pch);
	if (!c) DC_RET(bool, false);
	c->nindex = 0;
	DC_RET(bool, true);
}

EXPORT bool privacyKeeperDataContextChannelOperationKeyIndexAndGoPInfoByIndex(void *pch, int fidx, int *kidx, int *gsize, int *gidx)
{
	DC_LOCK;
	DC_CHANNEL *c = ch_of(pch);
	int g = gop_of(c, fidx);
	if (g < 0) DC_RET(bool, false);
	*kidx = c->keys[g];
	*gsize = gop_size(c, g);
	*gidx = g;
	DC_RET(bool, true);
}

EXPORT bool privacyKeeperDataContextObjectOperationGetMask(void *pobj, int midx, RECT_F *rect)
{
	DC_LOCK;
	DC_RET(bool, mask_get(obj_of(pobj), midx, rect));
}

EXPORT bool privacyKeeperDataContextObjectOperationSetMask(void *pobj, int midx, const RECT_F *rect, bool reversed)
{
	DC_LOCK;
	DC_RET(bool, mask_set(obj_of(pobj), midx, rect, reversed));
}

EXPORT int privacyKeeperDataContextIndexFromTick(int ch, uint32_t tick)
{
	DC_LOCK;
	DC_CHANNEL *c = ch_get(ch);
	if (!c || c->nframes == 0) DC_RET(int, -1);
	uint32_t base = c->frames[0].spot.tick, d = tick - base;
	int found = -1;
	for (int i = 0; i < c->nframes && (uint32_t)(c->frames[i].spot.tick - base) <= d; i++) found = i;
	DC_RET(int, found);
}

EXPORT int privacyKeeperDataContextLesserValidMaskIndex(int ch, int oidx, int fidx) { DC_LOCK; DC_RET(int, mask_search(ch, oidx, fidx, -1, true)); }
EXPORT int privacyKeeperDataContextGreaterValidMaskIndex(int ch, int oidx, int fidx) { DC_LOCK; DC_RET(int, mask_search(ch, oidx, fidx, 1, true)); }
EXPORT int privacyKeeperDataContextLesserEmptyMaskIndex(int ch, int oidx, int fidx) { DC_LOCK; DC_RET(int, mask_search(ch, oidx, fidx, -1, false)); }
EXPORT int privacyKeeperDataContextGreaterEmptyMaskIndex(int ch, int oidx, int fidx) { DC_LOCK; DC_RET(int, mask_search(ch, oidx, fidx, 1, false)); }

/* ======================================================================== video saver */

typedef bool (*FN_REQUEST_SCOPE)(uint64_t, uint64_t, PARAM_CHANNEL_SET *);
typedef bool (*FN_SET_SCOPE)(SCOPE *);
typedef bool (*FN_VOID)(void);
typedef bool (*FN_MOVE_TO_SPOT)(SPOT *);
typedef bool (*FN_SET_BOOL)(bool);
typedef bool (*FN_SET_CAMERA_LIST)(PARAM_CHANNEL_SET *, ROLLBACK_INFO *);
typedef void (*CB_INT)(int32_t);
typedef void (*CB_EXTRA)(uint64_t, uint64_t);
typedef void (*CB_STOP)(int32_t, int32_t);
typedef bool (*CB_SELECT_SCOPE)(SCOPE *, int32_t, SCOPE *);

enum { PH_CLEANUP = 8, PH_DONE = 2, PH_INITIALIZE = 3, PH_START = 4, PH_HEADER = 5, PH_CONTENT = 6, PH_FOOTER = 7 };
enum { R_COMPLETED = 1, R_CANCELED = 2, R_FAILED_TO_GET_IMAGES = 4, R_ERROR = 5, R_STORAGE_LIMIT = 7 };
enum { E_NONE = 0, E_HEADER = 1, E_BODY = 4, E_FOOTER = 5 };
enum { REQ_AGENT_QUERY = 2 };

static struct {
	FN_REQUEST_SCOPE requestScope; FN_SET_SCOPE setScope; FN_VOID loadFrames, pause, first, notifyEnd;
	FN_MOVE_TO_SPOT moveToSpot; FN_SET_BOOL setLoadSerializedFrame; FN_SET_CAMERA_LIST setCameraList;
	CB_INT onStatus, onStopRequested, onProgress; CB_EXTRA onProgressExtra; CB_STOP onStop; CB_SELECT_SCOPE onSelectScope;
} F;

typedef struct { int ch; RECT_F r; } ZONE;

static struct {
	pthread_mutex_t mu; pthread_cond_t cv;
	bool active, threadRunning, paused, stopped, stopReported;
	bool scopesLoaded, endOfPlay, reachedEnd, limitReached, writeFailed, gotNoFrame;
	pthread_t thread;
	PARAM_SAVE_VIDEO spec; char *path; int camera; SCOPE scope; int cams[256]; int ncams;
	ZONE *zones; int nzones; char *wm, *swm;
	SCOPE *scopes; int nscopes;
	FILE *f; int part; char **files; int nfiles;
	uint64_t fileBytes, totalBytes; uint32_t fileFrames, totalFrames;
	SPOT lastSpot[256]; bool haveLast[256];
	int64_t firstMs; bool haveFirst; int percent;
	struct timespec lastActivity;
} S = { .mu = PTHREAD_MUTEX_INITIALIZER, .cv = PTHREAD_COND_INITIALIZER };

static void status(int s) { CB_INT f = F.onStatus; if (f) f(s); }

static void put(FILE *f, const void *p, size_t n, bool *ok) { if (*ok && fwrite(p, 1, n, f) != n) *ok = false; }
static void put32(FILE *f, uint32_t v, bool *ok) { put(f, &v, 4, ok); }
static void put_str(FILE *f, const char *s, bool *ok) { uint32_t n = (uint32_t)strlen(s); put32(f, n, ok); put(f, s, n, ok); }

static char *part_path(int part)
{
	if (part == 0) return strdup(S.path);
	const char *slash = strrchr(S.path, '/'), *dot = strrchr(S.path, '.');
	if (dot && slash && dot < slash) dot = NULL;
	size_t stem = dot ? (size_t)(dot - S.path) : strlen(S.path);
	char *p = malloc(strlen(S.path) + 16);
	sprintf(p, "%.*s_%d%s", (int)stem, S.path, part, dot ? dot : "");
	return p;
}

/* opens the next part (S.mu held) */
static bool open_part(void)
{
	char *p = part_path(S.part);
	S.f = fopen(p, "wb");
	if (!S.f) { free(p); return false; }
	S.files = realloc(S.files, sizeof(char *) * (S.nfiles + 1));
	S.files[S.nfiles++] = p;
	bool ok = true;
	put(S.f, "PKVIDEO1", 8, &ok);
	put32(S.f, (uint32_t)S.part, &ok);
	put32(S.f, (uint32_t)S.spec.codec, &ok);
	put32(S.f, S.spec.resolution, &ok);
	put32(S.f, (uint32_t)S.camera, &ok);
	put_str(S.f, S.wm ? S.wm : "", &ok);
	put_str(S.f, S.swm ? S.swm : "", &ok);
	S.fileBytes = ok ? (uint64_t)ftell(S.f) : 0;
	S.fileFrames = 0;
	S.totalBytes += S.fileBytes;
	return ok;
}

/* closes the current part with its footer (S.mu held) */
static bool close_part(void)
{
	if (!S.f) return true;
	bool ok = true;
	put(S.f, "END ", 4, &ok);
	put32(S.f, S.fileFrames, &ok);
	if (fclose(S.f) != 0) ok = false;
	S.f = NULL;
	S.totalBytes += 8;
	return ok;
}

static void fill(uint8_t *px, int w, int h, int x0, int y0, int x1, int y1)
{
	if (x0 < 0) x0 = 0;
	if (y0 < 0) y0 = 0;
	if (x1 > w) x1 = w;
	if (y1 > h) y1 = h;
	for (int y = y0; y < y1; y++)
		for (int x = x0; x < x1; x++) { uint8_t *p = px + ((size_t)y * w + x) * 4; p[0] = p[1] = p[2] = 0; p[3] = 255; }
}
static void to_px(const RECT_F *r, int w, int h, int *x0, int *y0, int *x1, int *y1)
{
	*x0 = (int)floorf(r->l * w); *y0 = (int)floorf(r->t * h);
	*x1 = (int)ceilf(r->r * w); *y1 = (int)ceilf(r->b * h);
}

/* burns the data context's masks of the frame and the camera's zones into px */
static void burn(int ch, const SPOT *spot, uint8_t *px, int w, int h)
{
	DC_LOCK;
	DC_CHANNEL *c = ch_get(ch);
	int fidx = c ? find_spot(c, spot) : -1;
	if (c && fidx >= 0) {
		if (c->reversed) {
			uint8_t *keep = calloc((size_t)w * h, 1);
			for (int k = 0; k < c->nindex; k++) {
				if (!mask_valid_at(c->index[k], fidx)) continue;
				int x0, y0, x1, y1;
				to_px(&c->index[k]->masks[fidx].rect, w, h, &x0, &y0, &x1, &y1);
				for (int y = y0 < 0 ? 0 : y0; y < y1 && y < h; y++)
					for (int x = x0 < 0 ? 0 : x0; x < x1 && x < w; x++) keep[(size_t)y * w + x] = 1;
			}
			for (size_t i = 0; i < (size_t)w * h; i++)
				if (!keep[i]) { uint8_t *p = px + i * 4; p[0] = p[1] = p[2] = 0; p[3] = 255; }
			free(keep);
		} else {
			for (int k = 0; k < c->nindex; k++) {
				if (!mask_valid_at(c->index[k], fidx)) continue;
				int x0, y0, x1, y1;
				to_px(&c->index[k]->masks[fidx].rect, w, h, &x0, &y0, &x1, &y1);
				fill(px, w, h, x0, y0, x1, y1);
			}
		}
	}
	DC_UNLOCK;
	for (int i = 0; i < S.nzones; i++) {
		if (S.zones[i].ch != ch || !rect_valid(&S.zones[i].r)) continue;
		int x0, y0, x1, y1;
		to_px(&S.zones[i].r, w, h, &x0, &y0, &x1, &y1);
		fill(px, w, h, x0, y0, x1, y1);
	}
}

static bool cam_chosen(int ch)
{
	for (int i = 0; i < S.ncams; i++) if (S.cams[i] == ch) return true;
	return false;
}

static void touch(void) { clock_gettime(CLOCK_MONOTONIC, &S.lastActivity); }
static double since_activity(void)
{
	struct timespec n;
	clock_gettime(CLOCK_MONOTONIC, &n);
	return (double)(n.tv_sec - S.lastActivity.tv_sec) + (n.tv_nsec - S.lastActivity.tv_nsec) / 1e9;
}

/* reports the stop once: closes the output and calls back (not holding S.mu) */
static void report_stop(int reason, int error, bool completed)
{
	pthread_mutex_lock(&S.mu);
	if (S.stopReported) { pthread_mutex_unlock(&S.mu); return; }
	S.stopReported = true;
	bool ok = close_part();
	pthread_mutex_unlock(&S.mu);
	if (completed && !ok) { reason = R_ERROR; error = E_FOOTER; completed = false; }
	if (completed) {
		status(PH_FOOTER);
		if (F.onProgress) F.onProgress(100);
	}
	if (F.onStop) F.onStop(reason, error);
	pthread_cond_broadcast(&S.cv);
}

static void *saver_thread(void *arg)
{
	(void)arg;
	status(PH_INITIALIZE);
	PARAM_CHANNEL_SET cs = { S.ncams, S.cams };
	SCOPE chosen = S.scope;
	bool requested = F.requestScope && F.requestScope(S.scope.b.time, S.scope.e.time, &cs);
	pthread_mutex_lock(&S.mu);
	if (requested) {
		struct timespec dl;
		clock_gettime(CLOCK_REALTIME, &dl);
		dl.tv_sec += 3;
		while (!S.scopesLoaded && !S.stopped && !S.stopReported)
			if (pthread_cond_timedwait(&S.cv, &S.mu, &dl) != 0) break;
	}
	SCOPE *list = NULL;
	int nlist = 0;
	if (S.scopesLoaded && S.nscopes > 0) {
		nlist = S.nscopes;
		list = malloc(sizeof(SCOPE) * nlist);
		memcpy(list, S.scopes, sizeof(SCOPE) * nlist);
	}
	bool quit = S.stopped || S.stopReported;
	pthread_mutex_unlock(&S.mu);
	if (quit) { free(list); return NULL; }
	if (list && F.onSelectScope && !F.onSelectScope(list, nlist, &chosen)) {
		free(list);
		report_stop(R_CANCELED, E_NONE, false);
		return NULL;
	}
	free(list);
	pthread_mutex_lock(&S.mu);
	S.scope = chosen;
	pthread_mutex_unlock(&S.mu);

	ROLLBACK_INFO rbi = { chosen.b, 0 };
	if (F.setScope) F.setScope(&chosen);
	if (F.setCameraList) F.setCameraList(&cs, &rbi);
	if (F.setLoadSerializedFrame) F.setLoadSerializedFrame(true);

	pthread_mutex_lock(&S.mu);
	bool opened = open_part();
	if (!opened && S.f) { fclose(S.f); S.f = NULL; }
	touch();
	pthread_mutex_unlock(&S.mu);
	if (!opened) { report_stop(R_ERROR, E_HEADER, false); return NULL; }
	status(PH_START);
	status(PH_HEADER);
	status(PH_CONTENT);
	if (F.first) F.first();
	if (F.loadFrames) F.loadFrames();

	for (;;) {
		pthread_mutex_lock(&S.mu);
		struct timespec dl;
		clock_gettime(CLOCK_REALTIME, &dl);
		dl.tv_nsec += 100 * 1000000L;
		if (dl.tv_nsec >= 1000000000L) { dl.tv_sec++; dl.tv_nsec -= 1000000000L; }
		pthread_cond_timedwait(&S.cv, &S.mu, &dl);
		bool stop = S.stopped || S.stopReported, end = S.reachedEnd, eop = S.endOfPlay, limit = S.limitReached,
			failed = S.writeFailed, none = S.totalFrames == 0;
		bool idle = !S.paused && since_activity() > 10.0;
		pthread_mutex_unlock(&S.mu);
		if (stop) break;
		if (failed) { if (F.pause) F.pause(); report_stop(R_ERROR, E_BODY, false); break; }
		if (limit) { if (F.pause) F.pause(); report_stop(R_STORAGE_LIMIT, E_NONE, false); break; }
		if (end) {
			if (F.pause) F.pause();
			if (F.notifyEnd) F.notifyEnd();
			report_stop(none ? R_FAILED_TO_GET_IMAGES : R_COMPLETED, E_NONE, !none);
			break;
		}
		if (eop) { report_stop(none ? R_FAILED_TO_GET_IMAGES : R_COMPLETED, E_NONE, !none); break; }
		if (idle) { report_stop(R_FAILED_TO_GET_IMAGES, E_NONE, false); break; }
	}
	return NULL;
}

EXPORT bool privacyKeeperStartSaveVideo(const PARAM_SAVE_VIDEO *spec, const uint16_t *path, int camera, const SPOT *last,
	const int *cameras, int cameraCount, const SCOPE *scope, const SPOT *originalBegin,
	const int *zoneChannels, const RECT_F *zoneRects, int zoneCount,
	const uint16_t *watermark, int watermarkPos, const uint16_t *serviceWatermark, int serviceWatermarkPos)
{
	(void)last; (void)originalBegin; (void)watermarkPos; (void)serviceWatermarkPos;
	if (!spec || !path || !path[0] || !scope || cameraCount <= 0) return false;
	pthread_mutex_lock(&S.mu);
	if (S.active) { pthread_mutex_unlock(&S.mu); return false; }
	S.spec = *spec;
	free(S.path); S.path = u16to8(path);
	S.camera = camera;
	S.scope = *scope;
	S.ncams = 0;
	for (int i = 0; i < cameraCount && S.ncams < 256; i++) S.cams[S.ncams++] = cameras[i];
	free(S.zones);
	S.zones = zoneCount > 0 ? malloc(sizeof(ZONE) * zoneCount) : NULL;
	S.nzones = zoneCount > 0 ? zoneCount : 0;
	for (int i = 0; i < S.nzones; i++) { S.zones[i].ch = zoneChannels[i]; S.zones[i].r = zoneRects[i]; }
	free(S.wm); S.wm = u16to8(watermark);
	free(S.swm); S.swm = u16to8(serviceWatermark);
	free(S.scopes); S.scopes = NULL; S.nscopes = 0;
	for (int i = 0; i < S.nfiles; i++) free(S.files[i]);
	free(S.files); S.files = NULL; S.nfiles = 0;
	S.f = NULL; S.part = 0;
	S.fileBytes = S.totalBytes = 0; S.fileFrames = S.totalFrames = 0;
	memset(S.haveLast, 0, sizeof S.haveLast);
	S.haveFirst = false; S.percent = -1;
	S.paused = S.stopped = S.stopReported = false;
	S.scopesLoaded = S.endOfPlay = S.reachedEnd = S.limitReached = S.writeFailed = S.gotNoFrame = false;
	S.active = true;
	bool ok = pthread_create(&S.thread, NULL, saver_thread, NULL) == 0;
	S.threadRunning = ok;
	if (!ok) S.active = false;
	pthread_mutex_unlock(&S.mu);
	return ok;
}

EXPORT bool privacyKeeperStopSaveVideo(bool discard)
{
	pthread_mutex_lock(&S.mu);
	if (!S.active) { pthread_mutex_unlock(&S.mu); return false; }
	S.stopped = true;
	bool running = S.threadRunning, reported = S.stopReported;
	pthread_cond_broadcast(&S.cv);
	pthread_mutex_unlock(&S.mu);
	if (!reported && F.pause) F.pause();
	if (running) pthread_join(S.thread, NULL);
	pthread_mutex_lock(&S.mu);
	S.threadRunning = false;
	S.stopReported = true;
	close_part();
	if (discard) for (int i = 0; i < S.nfiles; i++) unlink(S.files[i]);
	pthread_mutex_unlock(&S.mu);
	status(PH_CLEANUP);
	status(PH_DONE);
	pthread_mutex_lock(&S.mu);
	S.active = false;
	S.paused = false;
	pthread_mutex_unlock(&S.mu);
	return true;
}

EXPORT bool privacyKeeperCancelSaveVideo(void)
{
	pthread_mutex_lock(&S.mu);
	bool stop = S.active && !S.stopReported;
	pthread_mutex_unlock(&S.mu);
	if (!stop) return true;
	if (F.pause) F.pause();
	pthread_mutex_lock(&S.mu);
	bool first = !S.stopReported;
	if (first) { S.stopReported = true; close_part(); }
	pthread_mutex_unlock(&S.mu);
	if (first) {
		if (F.onStopRequested) F.onStopRequested(REQ_AGENT_QUERY);
		if (F.onStop) F.onStop(R_CANCELED, E_NONE);
	}
	pthread_cond_broadcast(&S.cv);
	return true;
}

EXPORT bool privacyKeeperPauseSaveVideo(void)
{
	pthread_mutex_lock(&S.mu);
	bool ok = S.active && !S.paused && !S.stopReported;
	if (ok) S.paused = true;
	pthread_mutex_unlock(&S.mu);
	if (ok && F.pause) F.pause();
	return ok;
}

EXPORT bool privacyKeeperResumeSaveVideo(void)
{
	pthread_mutex_lock(&S.mu);
	bool ok = S.active && S.paused;
	if (ok) { S.paused = false; touch(); }
	bool play = ok && !S.stopReported;
	pthread_mutex_unlock(&S.mu);
	if (play && F.loadFrames) F.loadFrames();
	return ok;
}

EXPORT bool privacyKeeperResetSaveVideo(void)
{
	pthread_mutex_lock(&S.mu);
	bool ok = !S.active;
	if (ok) {
		S.paused = S.stopped = S.stopReported = false;
		S.fileBytes = S.totalBytes = 0; S.fileFrames = S.totalFrames = 0;
	}
	pthread_mutex_unlock(&S.mu);
	return ok;
}

EXPORT bool privacyKeeperIsSaveVideoActive(void) { pthread_mutex_lock(&S.mu); bool a = S.active; pthread_mutex_unlock(&S.mu); return a; }
EXPORT bool privacyKeeperSaveVideoPaused(void) { pthread_mutex_lock(&S.mu); bool p = S.paused; pthread_mutex_unlock(&S.mu); return p; }

EXPORT void privacyKeeperVideoSaverSetFnRequestScope(FN_REQUEST_SCOPE fn) { F.requestScope = fn; }
EXPORT void privacyKeeperVideoSaverSetFnSetScope(FN_SET_SCOPE fn) { F.setScope = fn; }
EXPORT void privacyKeeperVideoSaverSetFnLoadFrames(FN_VOID fn) { F.loadFrames = fn; }
EXPORT void privacyKeeperVideoSaverSetFnPause(FN_VOID fn) { F.pause = fn; }
EXPORT void privacyKeeperVideoSaverSetFnMoveToSpot(FN_MOVE_TO_SPOT fn) { F.moveToSpot = fn; }
EXPORT void privacyKeeperVideoSaverSetFnFirst(FN_VOID fn) { F.first = fn; }
EXPORT void privacyKeeperVideoSaverSetFnSetLoadSerializedFrame(FN_SET_BOOL fn) { F.setLoadSerializedFrame = fn; }
EXPORT void privacyKeeperVideoSaverSetFnSetCameraList(FN_SET_CAMERA_LIST fn) { F.setCameraList = fn; }
EXPORT void privacyKeeperVideoSaverSetFnNotifyEnd(FN_VOID fn) { F.notifyEnd = fn; }
EXPORT void privacyKeeperVideoSaverSetCallbackOnStatusUpdate(CB_INT fn) { F.onStatus = fn; }
EXPORT void privacyKeeperVideoSaverSetCallbackOnStopRequested(CB_INT fn) { F.onStopRequested = fn; }
EXPORT void privacyKeeperVideoSaverSetCallbackOnProgress(CB_INT fn) { F.onProgress = fn; }
EXPORT void privacyKeeperVideoSaverSetCallbackOnProgressExtra(CB_EXTRA fn) { F.onProgressExtra = fn; }
EXPORT void privacyKeeperVideoSaverSetCallbackOnStop(CB_STOP fn) { F.onStop = fn; }
EXPORT void privacyKeeperVideoSaverSetCallbackOnSelectScope(CB_SELECT_SCOPE fn) { F.onSelectScope = fn; }

EXPORT void privacyKeeperVideoSaverCallbackCommandBegin(int cmd) { (void)cmd; pthread_mutex_lock(&S.mu); touch(); pthread_mutex_unlock(&S.mu); }
EXPORT void privacyKeeperVideoSaverCallbackCommandEnd(int cmd) { (void)cmd; pthread_mutex_lock(&S.mu); touch(); pthread_mutex_unlock(&S.mu); }
EXPORT void privacyKeeperVideoSaverCallbackPlaySpeedChanged(int speed) { (void)speed; }
EXPORT void privacyKeeperVideoSaverCallbackNoFrameLoaded(void) { pthread_mutex_lock(&S.mu); S.gotNoFrame = true; pthread_mutex_unlock(&S.mu); }

EXPORT void privacyKeeperVideoSaverCallbackEndOfPlay(void)
{
	pthread_mutex_lock(&S.mu);
	if (S.active && !S.paused) S.endOfPlay = true;
	pthread_cond_broadcast(&S.cv);
	pthread_mutex_unlock(&S.mu);
}

EXPORT void privacyKeeperVideoSaverCallbackClipCopyScopesLoaded(const SCOPE_LIST *list)
{
	pthread_mutex_lock(&S.mu);
	free(S.scopes);
	S.nscopes = list && list->scopes ? (int)list->count : 0;
	S.scopes = S.nscopes ? malloc(sizeof(SCOPE) * S.nscopes) : NULL;
	if (S.nscopes) memcpy(S.scopes, list->scopes, sizeof(SCOPE) * S.nscopes);
	S.scopesLoaded = true;
	pthread_cond_broadcast(&S.cv);
	pthread_mutex_unlock(&S.mu);
}

static uint64_t rd(const uint8_t *p, int n) { uint64_t v = 0; for (int i = n - 1; i >= 0; i--) v = v << 8 | p[i]; return v; }

EXPORT void privacyKeeperVideoSaverCallbackFrameLoaded(const PARAM_BINARY_FRAME *frame)
{
	if (!frame || !frame->buf || frame->len < 28) return;
	const uint8_t *b = frame->buf;
	SPOT spot = { (uint32_t)rd(b + 8, 4), rd(b, 8), (uint32_t)rd(b + 12, 4) };
	int ch = b[16], key = b[17], w = (int)rd(b + 18, 2), h = (int)rd(b + 20, 2);
	uint32_t size = (uint32_t)rd(b + 24, 4);
	if ((uint64_t)size + 28 > (uint64_t)frame->len) return;
	int64_t progress = -1;
	uint64_t bytes = 0, secs = 0;
	pthread_mutex_lock(&S.mu);
	touch();
	if (!S.active || S.stopReported || !S.f || !cam_chosen(ch)) { pthread_mutex_unlock(&S.mu); return; }
	if (S.scope.e.time != T_INVALID && sp_cmp(&spot, &S.scope.e) > 0) {
		S.reachedEnd = true;
		pthread_cond_broadcast(&S.cv);
		pthread_mutex_unlock(&S.mu);
		return;
	}
	if ((S.scope.b.time != T_INVALID && sp_cmp(&spot, &S.scope.b) < 0) || (S.haveLast[ch] && sp_cmp(&spot, &S.lastSpot[ch]) <= 0)) {
		pthread_mutex_unlock(&S.mu);
		return;
	}
	uint64_t record = 36 + (uint64_t)size;
	if (S.spec.fileLimit && S.spec.maxFileSize > 0 && S.fileFrames > 0 &&
		S.fileBytes + record + 8 > (uint64_t)S.spec.maxFileSize * 1024 * 1024) {
		if (!S.spec.fileSplit) {
			S.limitReached = true;
			pthread_cond_broadcast(&S.cv);
			pthread_mutex_unlock(&S.mu);
			return;
		}
		bool ok = close_part();
		S.part++;
		if (!ok || !open_part()) {
			S.writeFailed = true;
			pthread_cond_broadcast(&S.cv);
			pthread_mutex_unlock(&S.mu);
			return;
		}
	}
	uint8_t *px = malloc(size ? size : 1);
	memcpy(px, b + 28, size);
	if ((uint64_t)w * h * 4 <= size) burn(ch, &spot, px, w, h);
	bool ok = true;
	uint8_t head[32];
	memcpy(head, "FRAM", 4);
	head[4] = (uint8_t)ch; head[5] = (uint8_t)key;
	memcpy(head + 6, b + 18, 4);	/* width, height */
	head[10] = head[11] = 0;
	memcpy(head + 12, b, 8);	/* time */
	memcpy(head + 20, b + 8, 8);	/* segment, tick */
	memcpy(head + 28, b + 24, 4);	/* size */
	put(S.f, head, 32, &ok);
	put(S.f, px, size, &ok);
	free(px);
	if (!ok) {
		S.writeFailed = true;
		pthread_cond_broadcast(&S.cv);
		pthread_mutex_unlock(&S.mu);
		return;
	}
	S.fileBytes += 32 + size;
	S.totalBytes += 32 + size;
	S.fileFrames++;
	S.totalFrames++;
	S.lastSpot[ch] = spot;
	S.haveLast[ch] = true;
	int64_t ms = t_ms(spot.time);
	if (!S.haveFirst) { S.firstMs = ms; S.haveFirst = true; }
	if (S.scope.b.time != T_INVALID && S.scope.e.time != T_INVALID) {
		int64_t b0 = t_ms(S.scope.b.time), e0 = t_ms(S.scope.e.time);
		int pc = e0 > b0 ? (int)((ms - b0) * 100 / (e0 - b0)) : 100;
		if (pc < 0) pc = 0;
		if (pc > 100) pc = 100;
		if (pc != S.percent) { S.percent = pc; progress = pc; }
	}
	bytes = S.totalBytes;
	secs = (uint64_t)((ms - S.firstMs) / 1000);
	pthread_mutex_unlock(&S.mu);
	if (progress >= 0 && F.onProgress) F.onProgress((int32_t)progress);
	if (F.onProgressExtra) F.onProgressExtra(bytes, secs);
}

/* ---- option tables ---- */
typedef struct { int value; const char *name; } OPT;
static const OPT CODECS[] = { { 1, "MJPEG" }, { 2, "MPEG-4" }, { 3, "H.264" }, { 4, "H.265" }, { 5, "Xvid" }, { 6, "H.263" }, { 7, "Uncompressed" } };
static const OPT BASES[] = { { 0, "Baseline" }, { 1, "Main" }, { 2, "High" } };
static const OPT RESOLUTIONS[] = { { 0, "Original" }, { 640 << 16 | 480, "640x480" }, { 1280 << 16 | 720, "1280x720" }, { 1920 << 16 | 1080, "1920x1080" } };
static const OPT RATIOS[] = { { 0, "Original" }, { 1, "4:3" }, { 2, "16:9" } };

static const OPT *opt_table(int type, int *n)
{
	switch (type) {
	case 0: *n = 7; return CODECS;
	case 1: *n = 3; return BASES;
	case 2: *n = 4; return RESOLUTIONS;
	case 3: *n = 3; return RATIOS;
	}
	*n = 0;
	return NULL;
}
static const OPT *opt_item(int type, int item)
{
	int n;
	const OPT *t = opt_table(type, &n);
	return t && item >= 0 && item < n ? &t[item] : NULL;
}

EXPORT bool privacyKeeperVideoOptionDescriptionCount(int type, int *count)
{
	int n;
	if (!opt_table(type, &n) || !count) return false;
	*count = n;
	return true;
}
EXPORT bool privacyKeeperSaveVideoOptionDescItemLength(int type, int item, int *length)
{
	const OPT *o = opt_item(type, item);
	if (!o || !length) return false;
	*length = (int)strlen(o->name) + 1;
	return true;
}
EXPORT bool privacyKeeperSaveVideoOptionDescItem(int type, int item, uint16_t *buf, int length)
{
	const OPT *o = opt_item(type, item);
	if (!o || !buf || length < (int)strlen(o->name) + 1) return false;
	int i = 0;
	for (; o->name[i]; i++) buf[i] = (uint8_t)o->name[i];
	buf[i] = 0;
	return true;
}
EXPORT bool privacyKeeperVideoOptionDescriptionValue(int type, int item, int *value)
{
	const OPT *o = opt_item(type, item);
	if (!o || !value || type == 2) return false;
	*value = o->value;
	return true;
}
EXPORT bool privacyKeeperVideoOptionDescriptionResValue(int type, int item, uint32_t *value)
{
	const OPT *o = opt_item(type, item);
	if (!o || !value || type != 2) return false;
	*value = (uint32_t)o->value;
	return true;
}
EXPORT bool privacyKeeperSaveVideoOptionRange(int type, int sub, int *min, int *max)
{
	int lo, hi;
	switch (type) {
	case 0: lo = 256; hi = 16384; break;
	case 1: lo = 1; hi = 300; break;
	case 2: lo = 1; hi = 100; break;
	case 3: if (sub < 1 || sub > 7) return false; lo = 1; hi = 4096; break;
	default: return false;
	}
	*min = lo;
	*max = hi;
	return true;
}

/* ======================================================================== others */

EXPORT uint32_t privacyKeeperDirectoryFreeSpace(const uint16_t *dir)
{
	char *p = u16to8(dir);
	struct statvfs v;
	uint64_t n = p && statvfs(p, &v) == 0 ? (uint64_t)v.f_bavail * v.f_frsize : 0;
	free(p);
	return n > 0xFFFFFFFFULL ? 0xFFFFFFFFU : (uint32_t)n;
}

EXPORT int privacyKeeperHighPrecisionByteSizeFormattedString(int64_t size, uint16_t *buf, int length)
{
	static const char *units[] = { "KB", "MB", "GB", "TB" };
	char s[64];
	if (size < 1024) snprintf(s, sizeof s, "%lld B", (long long)size);
	else {
		double v = (double)size / 1024;
		int u = 0;
		while (v >= 1024 && u < 3) { v /= 1024; u++; }
		snprintf(s, sizeof s, "%.2f %s", v, units[u]);
	}
	int n = 0;
	for (; s[n] && n < length; n++) buf[n] = (uint8_t)s[n];
	return n;
}

EXPORT bool privacyKeeperCheckLicenseWibuKey(int type)
{
	(void)type;
	return false;	/* no dongle here */
}

EXPORT uint64_t privacyKeeperCheckCurrentTime(uint64_t expiringTime, int *result)
{
	uint64_t now = t_now();
	if (now == T_INVALID) {
		if (result) *result = 1;	/* CHECK_TIME */
		return T_INVALID;
	}
	if (result) *result = expiringTime != T_INVALID && expiringTime != 0 && expiringTime <= now ? 3 : 0;
	return now;
}

/* ======================================================================== painter */

#define MAX_IDS 4096
typedef struct { bool used; int painter; int w, h; bool capture; uint32_t *px; } TEX;
typedef struct { bool used; int painter; int height; } FNT;
typedef struct { bool used; int tex; } SURF;

static pthread_mutex_t g_pt = PTHREAD_MUTEX_INITIALIZER;
static bool g_painters[MAX_IDS];
static TEX g_tex[MAX_IDS];
static FNT g_fonts[MAX_IDS];
static SURF g_surf[MAX_IDS];

#define PT_LOCK pthread_mutex_lock(&g_pt)
#define PT_UNLOCK pthread_mutex_unlock(&g_pt)
#define PT_RET(T, v) do { T r_ = (v); PT_UNLOCK; return r_; } while (0)

static bool painter_ok(int p) { return p >= 0 && p < MAX_IDS && g_painters[p]; }
static TEX *tex_get(int p, int t) { return painter_ok(p) && t >= 0 && t < MAX_IDS && g_tex[t].used && g_tex[t].painter == p ? &g_tex[t] : NULL; }
static uint64_t tex_bytes(void)
{
	uint64_t n = 0;
	for (int i = 0; i < MAX_IDS; i++) if (g_tex[i].used) n += (uint64_t)g_tex[i].w * g_tex[i].h * 4;
	return n;
}
static uint32_t argb_to_px(uint32_t argb) { return argb; }	/* BGRA bytes in memory = ARGB little-endian word */
static void px_fill(TEX *t, int x0, int y0, int x1, int y1, uint32_t c)
{
	if (x0 < 0) x0 = 0;
	if (y0 < 0) y0 = 0;
	if (x1 > t->w) x1 = t->w;
	if (y1 > t->h) y1 = t->h;
	for (int y = y0; y < y1; y++) for (int x = x0; x < x1; x++) t->px[(size_t)y * t->w + x] = c;
}
static void clip_rect(const RECT_F *a, const RECT_F *roi, int *x0, int *y0, int *x1, int *y1)
{
	float l = a->l, t = a->t, r = a->r, b = a->b;
	if (roi && rect_valid(roi)) {
		if (l < roi->l) l = roi->l;
		if (t < roi->t) t = roi->t;
		if (r > roi->r) r = roi->r;
		if (b > roi->b) b = roi->b;
	}
	*x0 = (int)floorf(l); *y0 = (int)floorf(t); *x1 = (int)ceilf(r); *y1 = (int)ceilf(b);
}

EXPORT int privacyKeeperCreatePainter(void)
{
	PT_LOCK;
	for (int i = 0; i < MAX_IDS; i++) if (!g_painters[i]) { g_painters[i] = true; PT_RET(int, i); }
	PT_RET(int, -1);
}

static void tex_free(TEX *t) { free(t->px); memset(t, 0, sizeof *t); }

EXPORT bool privacyKeeperDestroyPainter(int p)
{
	PT_LOCK;
	if (!painter_ok(p)) PT_RET(bool, false);
	for (int i = 0; i < MAX_IDS; i++) {
		if (g_tex[i].used && g_tex[i].painter == p) tex_free(&g_tex[i]);
		if (g_fonts[i].used && g_fonts[i].painter == p) g_fonts[i].used = false;
	}
	g_painters[p] = false;
	PT_RET(bool, true);
}

static bool tex_alloc(TEX *t, const SIZE *s, bool capture, bool *oom)
{
	if (!s || s->cx <= 0 || s->cy <= 0) return false;
	uint64_t need = (uint64_t)s->cx * s->cy * 4;
	if (tex_bytes() + need > 256ULL * 1024 * 1024) { if (oom) *oom = true; return false; }
	uint32_t *px = calloc((size_t)s->cx * s->cy, 4);
	if (!px) { if (oom) *oom = true; return false; }
	free(t->px);
	t->px = px; t->w = s->cx; t->h = s->cy; t->capture = capture;
	return true;
}

EXPORT int privacyKeeperCreateTexture(int p, const SIZE *size, bool capture, bool *outOfMemory)
{
	PT_LOCK;
	if (outOfMemory) *outOfMemory = false;
	if (!painter_ok(p)) PT_RET(int, -1);
	for (int i = 0; i < MAX_IDS; i++)
		if (!g_tex[i].used) {
			if (!tex_alloc(&g_tex[i], size, capture, outOfMemory)) PT_RET(int, -1);
			g_tex[i].used = true;
			g_tex[i].painter = p;
			PT_RET(int, i);
		}
	PT_RET(int, -1);
}

EXPORT bool privacyKeeperDestroyTexture(int p, int t)
{
	PT_LOCK;
	TEX *x = tex_get(p, t);
	if (!x) PT_RET(bool, false);
	tex_free(x);
	PT_RET(bool, true);
}

EXPORT bool privacyKeeperResetTexture(int p, int t, const SIZE *size, bool capture, bool *outOfMemory)
{
	PT_LOCK;
	if (outOfMemory) *outOfMemory = false;
	TEX *x = tex_get(p, t);
	PT_RET(bool, x && tex_alloc(x, size, capture, outOfMemory));
}

EXPORT void privacyKeeperDestroyInternalTextureBuffers(int p) { (void)p; }

EXPORT void privacyKeeperDestroyAllTextures(int p)
{
	PT_LOCK;
	for (int i = 0; i < MAX_IDS; i++) if (g_tex[i].used && g_tex[i].painter == p) tex_free(&g_tex[i]);
	PT_UNLOCK;
}

EXPORT void *privacyKeeperAcquireSurface(int p, int t, int *skey)
{
	PT_LOCK;
	TEX *x = tex_get(p, t);
	if (!x) PT_RET(void *, NULL);
	for (int i = 0; i < MAX_IDS; i++)
		if (!g_surf[i].used) { g_surf[i].used = true; g_surf[i].tex = t; if (skey) *skey = i; PT_RET(void *, x->px); }
	PT_RET(void *, NULL);
}

EXPORT bool privacyKeeperReleaseSurface(int skey)
{
	PT_LOCK;
	if (skey < 0 || skey >= MAX_IDS || !g_surf[skey].used) PT_RET(bool, false);
	g_surf[skey].used = false;
	PT_RET(bool, true);
}

EXPORT bool privacyKeeperReleaseSurfaceByRawPointer(void *raw)
{
	PT_LOCK;
	for (int i = 0; i < MAX_IDS; i++)
		if (g_surf[i].used && g_tex[g_surf[i].tex].px == raw) { g_surf[i].used = false; PT_RET(bool, true); }
	PT_RET(bool, false);
}

static uint8_t clamp8(int v) { return (uint8_t)(v < 0 ? 0 : v > 255 ? 255 : v); }

EXPORT bool privacyKeeperPainterDrawImage(int p, int t, const PARAMD_PICTURE *pic, const RECT_F *dst, const RECT_F *src, int format, bool *outOfMemory)
{
	if (outOfMemory) *outOfMemory = false;
	PT_LOCK;
	TEX *x = tex_get(p, t);
	if (!x || !pic || !dst || !src || !pic->data[0] || !rect_valid(dst) || !rect_valid(src) || (format != 0 && format != 1)) PT_RET(bool, false);
	if (format == 0 && (!pic->data[1] || !pic->data[2])) PT_RET(bool, false);
	int x0, y0, x1, y1;
	clip_rect(dst, NULL, &x0, &y0, &x1, &y1);
	float sx = (src->r - src->l) / (dst->r - dst->l), sy = (src->b - src->t) / (dst->b - dst->t);
	for (int y = y0 < 0 ? 0 : y0; y < y1 && y < x->h; y++) {
		int py = (int)(src->t + (y + 0.5f - dst->t) * sy);
		for (int xx = x0 < 0 ? 0 : x0; xx < x1 && xx < x->w; xx++) {
			int pxx = (int)(src->l + (xx + 0.5f - dst->l) * sx);
			if (pxx < 0 || py < 0) continue;
			uint32_t c;
			if (format == 1) {
				const uint8_t *s = (const uint8_t *)pic->data[0] + (size_t)py * pic->linesize[0] + (size_t)pxx * 4;
				c = (uint32_t)s[0] | (uint32_t)s[1] << 8 | (uint32_t)s[2] << 16 | (uint32_t)s[3] << 24;
			} else {
				int Y = ((const uint8_t *)pic->data[0])[(size_t)py * pic->linesize[0] + pxx] - 16;
				int U = ((const uint8_t *)pic->data[1])[(size_t)(py / 2) * pic->linesize[1] + pxx / 2] - 128;
				int V = ((const uint8_t *)pic->data[2])[(size_t)(py / 2) * pic->linesize[2] + pxx / 2] - 128;
				int r = (298 * Y + 409 * V + 128) >> 8, g = (298 * Y - 100 * U - 208 * V + 128) >> 8, b = (298 * Y + 516 * U + 128) >> 8;
				c = (uint32_t)clamp8(b) | (uint32_t)clamp8(g) << 8 | (uint32_t)clamp8(r) << 16 | 0xFF000000u;
			}
			x->px[(size_t)y * x->w + xx] = c;
		}
	}
	PT_RET(bool, true);
}

EXPORT bool privacyKeeperPainterDrawTexture(int p, int ts, int td, const RECT_F *dst, const RECT_F *src, bool background, bool overlay)
{
	(void)background;
	PT_LOCK;
	TEX *s = tex_get(p, ts), *d = tex_get(p, td);
	if (!s || !d || !dst || !src || !rect_valid(dst) || !rect_valid(src)) PT_RET(bool, false);
	int x0, y0, x1, y1;
	clip_rect(dst, NULL, &x0, &y0, &x1, &y1);
	float sx = (src->r - src->l) / (dst->r - dst->l), sy = (src->b - src->t) / (dst->b - dst->t);
	for (int y = y0 < 0 ? 0 : y0; y < y1 && y < d->h; y++) {
		int py = (int)(src->t + (y + 0.5f - dst->t) * sy);
		if (py < 0 || py >= s->h) continue;
		for (int xx = x0 < 0 ? 0 : x0; xx < x1 && xx < d->w; xx++) {
			int pxx = (int)(src->l + (xx + 0.5f - dst->l) * sx);
			if (pxx < 0 || pxx >= s->w) continue;
			uint32_t c = s->px[(size_t)py * s->w + pxx], *o = &d->px[(size_t)y * d->w + xx];
			if (overlay) {
				uint32_t a = c >> 24, r = 0;
				for (int k = 0; k < 24; k += 8) r |= ((((c >> k) & 0xFF) * a + ((*o >> k) & 0xFF) * (255 - a)) / 255) << k;
				*o = r | (*o & 0xFF000000u);
			} else *o = c;
		}
	}
	PT_RET(bool, true);
}

EXPORT int privacyKeeperCreateFont(int p, const FONT *f)
{
	PT_LOCK;
	if (!painter_ok(p) || !f || f->height <= 0) PT_RET(int, -1);
	for (int i = 0; i < MAX_IDS; i++)
		if (!g_fonts[i].used) { g_fonts[i].used = true; g_fonts[i].painter = p; g_fonts[i].height = f->height; PT_RET(int, i); }
	PT_RET(int, -1);
}

EXPORT bool privacyKeeperDestroyFont(int p, int fk)
{
	PT_LOCK;
	if (fk < 0 || fk >= MAX_IDS || !g_fonts[fk].used || g_fonts[fk].painter != p) PT_RET(bool, false);
	g_fonts[fk].used = false;
	PT_RET(bool, true);
}

static FNT *font_get(int p, int fk) { return fk >= 0 && fk < MAX_IDS && g_fonts[fk].used && g_fonts[fk].painter == p ? &g_fonts[fk] : NULL; }

EXPORT bool privacyKeeperPainterCalcText(int p, int t, int fk, const uint16_t *text, const POINT *pt, RECT *rect, bool singleLine)
{
	PT_LOCK;
	FNT *f = font_get(p, fk);
	if (!tex_get(p, t) || !f || !text || !pt || !rect) PT_RET(bool, false);
	int cw = f->height / 2 > 0 ? f->height / 2 : 1, lines = 1, cols = 0, longest = 0;
	for (const uint16_t *c = text; *c; c++) {
		if (*c == '\n' && !singleLine) { lines++; cols = 0; continue; }
		if (++cols > longest) longest = cols;
	}
	rect->l = pt->x; rect->t = pt->y; rect->r = pt->x + longest * cw; rect->b = pt->y + lines * f->height;
	PT_RET(bool, true);
}

EXPORT bool privacyKeeperPainterDrawText(int p, int t, int fk, const uint16_t *text, const RECT *rect, const COLOR *color)
{
	PT_LOCK;
	TEX *x = tex_get(p, t);
	FNT *f = font_get(p, fk);
	if (!x || !f || !text || !rect || !color) PT_RET(bool, false);
	int cw = f->height / 2 > 0 ? f->height / 2 : 1, cx = rect->l, cy = rect->t;
	for (const uint16_t *c = text; *c; c++) {
		if (*c == '\n') { cx = rect->l; cy += f->height; continue; }
		if (*c != ' ') {
			int x0 = cx, y0 = cy + 1, x1 = cx + cw - 1, y1 = cy + f->height - 1;
			if (x1 > rect->r) x1 = rect->r;
			if (y1 > rect->b) y1 = rect->b;
			px_fill(x, x0, y0, x1, y1, argb_to_px(color->value));
		}
		cx += cw;
	}
	PT_RET(bool, true);
}

EXPORT bool privacyKeeperPainterDrawRect(int p, int t, const RECT_F *rect, const COLOR *color, float lineWidth)
{
	PT_LOCK;
	TEX *x = tex_get(p, t);
	if (!x || !rect || !color) PT_RET(bool, false);
	int x0, y0, x1, y1, lw = lineWidth >= 1 ? (int)lineWidth : 1;
	clip_rect(rect, NULL, &x0, &y0, &x1, &y1);
	uint32_t c = argb_to_px(color->value);
	px_fill(x, x0, y0, x1, y0 + lw, c);
	px_fill(x, x0, y1 - lw, x1, y1, c);
	px_fill(x, x0, y0, x0 + lw, y1, c);
	px_fill(x, x1 - lw, y0, x1, y1, c);
	PT_RET(bool, true);
}

EXPORT bool privacyKeeperPainterFillRect(int p, int t, const RECT_F *roi, const RECT_F *rect, const COLOR *color)
{
	PT_LOCK;
	TEX *x = tex_get(p, t);
	if (!x || !rect || !color) PT_RET(bool, false);
	int x0, y0, x1, y1;
	clip_rect(rect, roi, &x0, &y0, &x1, &y1);
	px_fill(x, x0, y0, x1, y1, argb_to_px(color->value));
	PT_RET(bool, true);
}

EXPORT bool privacyKeeperPainterClearTexture(int p, int t, const COLOR *color)
{
	PT_LOCK;
	TEX *x = tex_get(p, t);
	if (!x || !color) PT_RET(bool, false);
	px_fill(x, 0, 0, x->w, x->h, argb_to_px(color->value));
	PT_RET(bool, true);
}

EXPORT bool privacyKeeperPainterMosaicRect(int p, int t, const RECT_F *roi, const RECT_F *rect)
{
	PT_LOCK;
	TEX *x = tex_get(p, t);
	if (!x || !rect) PT_RET(bool, false);
	int x0, y0, x1, y1;
	clip_rect(rect, roi, &x0, &y0, &x1, &y1);
	if (x0 < 0) x0 = 0;
	if (y0 < 0) y0 = 0;
	if (x1 > x->w) x1 = x->w;
	if (y1 > x->h) y1 = x->h;
	for (int by = y0; by < y1; by += 8)
		for (int bx = x0; bx < x1; bx += 8) {
			uint64_t sum[4] = { 0 }, n = 0;
			int ey = by + 8 < y1 ? by + 8 : y1, ex = bx + 8 < x1 ? bx + 8 : x1;
			for (int y = by; y < ey; y++) for (int xx = bx; xx < ex; xx++, n++)
				for (int k = 0; k < 4; k++) sum[k] += (x->px[(size_t)y * x->w + xx] >> (8 * k)) & 0xFF;
			uint32_t c = 0;
			for (int k = 0; k < 4; k++) c |= (uint32_t)(sum[k] / n) << (8 * k);
			for (int y = by; y < ey; y++) for (int xx = bx; xx < ex; xx++) x->px[(size_t)y * x->w + xx] = c;
		}
	PT_RET(bool, true);
}

EXPORT bool privacyKeeperPainterTextureSize(int p, int t, SIZE *size)
{
	PT_LOCK;
	TEX *x = tex_get(p, t);
	if (!x || !size) PT_RET(bool, false);
	size->cx = x->w;
	size->cy = x->h;
	PT_RET(bool, true);
}

EXPORT bool privacyKeeperPainterSaveTexture(int p, int t, int ct, const uint16_t *path)
{
	PT_LOCK;
	TEX *s = tex_get(p, t), *c = tex_get(p, ct);
	if (!s || !c || c->w != s->w || c->h != s->h || !path) PT_RET(bool, false);
	memcpy(c->px, s->px, (size_t)s->w * s->h * 4);
	char *f8 = u16to8(path);
	FILE *f = fopen(f8, "wb");
	free(f8);
	if (!f) PT_RET(bool, false);
	uint32_t img = (uint32_t)c->w * c->h * 4;
	uint8_t h[54] = { 'B', 'M' };
	uint32_t v;
	v = 54 + img; memcpy(h + 2, &v, 4);
	v = 54; memcpy(h + 10, &v, 4);
	v = 40; memcpy(h + 14, &v, 4);
	int32_t w = c->w, hh = c->h; memcpy(h + 18, &w, 4); memcpy(h + 22, &hh, 4);
	h[26] = 1; h[28] = 32;
	memcpy(h + 34, &img, 4);
	bool ok = fwrite(h, 1, 54, f) == 54;
	for (int y = c->h - 1; ok && y >= 0; y--) ok = fwrite(&c->px[(size_t)y * c->w], 4, c->w, f) == (size_t)c->w;
	if (fclose(f) != 0) ok = false;
	PT_RET(bool, ok);
}

EXPORT bool privacyKeeperPainterDeviceReset(int p) { PT_LOCK; PT_RET(bool, painter_ok(p)); }

EXPORT bool privacyKeeperPainterDeviceTestCooperativeLevel(int p, int *hr)
{
	PT_LOCK;
	if (hr) *hr = 0;	/* D3D_OK */
	PT_RET(bool, painter_ok(p));
}
