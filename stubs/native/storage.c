/*
 * Stand-in for taldetecStorageWin64.dll (the taldetec storage library): every storage_* function that
 * sdk/src/Storage.Native.cs declares. It reads and writes its own plain clip file format (below);
 * every answer is computed from those files. A "recorder" (storage_connect) is a folder of such files.
 *
 * CLIP FILE FORMAT (all integers little-endian; text UTF-8 without terminator; TIME64 = the ordered
 * 64-bit encoding documented at the top of foundation.c)
 *   magic "TDSCLIP1" (8 bytes), then records to the end of the file, in any order:
 *   u32 tag (4 ASCII chars, first char in the lowest byte), u32 payload length, payload.
 *   "SITE" site name                       "PASS" revised password (protected when non-empty)
 *   "CAM " u32 camera (0..254), title (none or empty: "CAM" and the camera number in 3 digits)
 *   "FEYE" u32 camera, u8 mount, u8[3] 0, u32 centre x, centre y, radius x, radius y (pixels): a fisheye
 *          camera; each of its frames carries these in FRAME's fishEye, with has = 1 (copies keep it)
 *   "FRM " u64 time, u32 segment, u32 tick, u8 camera, u8 key (1: key frame), u16 width, u16 height,
 *          u16 0, u32 size, then size bytes of RAW PIXELS: 32-bit BGRA (bytes B,G,R,A), width*height
 *          pixels, top row first, no padding (size = width*height*4). A frame's spot is
 *          (segment, time, tick); frames are ordered by segment, time, tick, camera.
 *   "ZONE" u32 camera, u32 n, n * (f32 left, top, right, bottom)      privacy zones of a camera
 *   "WMRK" u32 kind (0: OSD watermark, 1: service OSD watermark), i32 position (OSD_WATER_MARK.POS),
 *          u32 colour ARGB, u32 outline ARGB, text
 *   "UDAT" u32 key length, key, value      user data by key
 *   "UNUM" u32 number, value               user data by number (NUMBERED_USER_DATA)
 *   "EXPI" u64 expiring time, u32 n, n * (u8 external, u8 0, u16 port, u32 address length, address)
 *   "FLAG" u32 bits: 1 mobile device storage, 2 has GPS data
 *   "OBEG" / "EXPS"  u64 time, u32 segment, u32 tick: original begin spot / export spot
 *   "EVNT" u64 time, u8 type (EVENT_QUERY_CONDITION_EX.EVT_KEY), u8 camera, u8 event id, u8 0, label
 *   "TXIN" u64 time, u8 text-in channel, u8[3] 0, u32 record-camera bits, text
 *   "GPS " u64 time, text
 *   "MHDR" u32 header version, u32 n, n * i32 feature, 32 ASCII salt chars: privacy metadata header
 *   "MELM" element text (metadata of header version 1 and up, one record per element, in order)
 *   "MREC" i32 type, text (metadata of header version 0, one record per item, in order)
 * A copy (storage_requestClipCopy) or a metadata write rewrites these records; nothing else is kept.
 * storage_getType: 1 for a clip file (App's ClipGeneration.VMS_FILE), 3 (STORAGE_GENERATION.V3) for
 * a recorder. A clip with a password or with metadata calls back 28 during storage_open, which
 * fails (last error 3) unless storage_checkClipPassword accepted a password in that callback.
 * Passwords: reviseClipPassword(p) = 16 lowercase hex digits of FNV-1a-64 over p's UTF-8 bytes; PASS
 * holds revise(typed) (a copy: its option's password); the password check takes stored, or stored
 * followed by the 32 salt chars of MHDR when the clip has metadata (what Clip.revisePassword builds);
 * the metadata look-ups by path take stored; the expiry info takes revise(the password as typed).
 *
 * CALLBACKS (storage_register_callback ids; lParam points at the payload, valid during the call)
 *   0 connected, 1 disconnected, 2 opened, 3 closed (no payload)
 *   4 PARAM_DATELIST (days, 00:00), 5 PARAMS_TIMEHOURLIST, 6 PARAMS_RECTIMELIST (packed: u32 count,
 *     RECTIME* {SPOT, i32 resolution, u32[32] bit 0 = camera recorded})
 *   7 SCOPE (one per segment) then 8; 9 SCOPE_LIST between 58 and 59; 10 SPOT_LIST
 *   events: 12 per match (PARAMS_LOGINFO) then 11 (PARAMS_LOGINFOLIST); Ex query: 41 per match, 40
 *   text-in: 14 per match (PARAMS_TEXTIN) then 13 (PARAMS_TEXTINLIST); Ex query: 43 per match, 42
 *   GPS: 16 per match (PARAMS_GPSDATA) then 15 (PARAMS_GPSDATALIST). Queries give 32 matches a call;
 *     next=true goes on after the last one given.
 *   17 FRAME (player frame; _data = raw pixels), 57 PARAM_BINARY_FRAME instead when serialized frames
 *     are on (buffer = a "FRM " payload: 28-byte header + pixels), 18 no frame, 19 end of play,
 *   20 speed in lParam (1 while playing, 0 when stopped), 44/45 command begun/ended (wParam = command;
 *     NEXT_FRM, PREV_FRM, FIRST_FRM, LAST_FRM are reported as NEXT, PREV, FIRST, LAST),
 *   47 ROLLBACK_INFO to fill (ROLLBACK command), 38 product info missing (u8 proceed; no SITE record)
 *   28 clip password used (open of a clip with a password or metadata), 29 wrong password
 *   21 SCOPE_LIST (copy scope list), 50 PARAMS_CLIPCOPYSIZE_EX per measured section then 23,
 *   24 PARAMS_CLIPCOPYSIZE (total, size in KiB), 62/63 CLIP_COPY_SECTION, 48 PROGRESS, 49
 *   PARAMS_CLIPCOPY_EX (no data items; _step = CLIP_COPY_STATUS), 22 canceled, 31 CLIP_COPY_ERROR_INFO
 *   (generation 3, ec = storage error code); contexts: 32 (wParam id), 33, 34, 35
 *   54, 55 FRAME per frame (_data only when data is included), 56 (storage_loadFrames, synchronous);
 *     spots only: 51, 52 SPOT, 53
 *   26 device list (packed u32 count, RECORDED_DEVICE_INFO*), 27 RECORDED_DEVICE_INFO, 30 PARAMS_LOG
 *   Player, clip copy and measuring run on worker threads; everything else calls back on the
 *   caller's thread before returning.
 * LAST ERRORS (storage_getLastError; 0 after a call that succeeded): 3 wrong password, 4 camera list
 *   buffer too short, 5 not a clip file, 6 no metadata, 9 write failed, 10 metadata over the size
 *   limit, 11 nothing opened/connected, 13 cannot create file, 18 no metadata target, 37 no such file,
 *   87 bad argument, 103 no more metadata elements, 122 buffer too short, 200 canceled.
 * CLIP COPY: freeSize of the measure = largest section file in KiB (0: one file). Sections are named
 *   path itself when there is one, else "<path stem>_<k>.<ext>" for k = 1..n. Cancel removes the file
 *   being written. Copies keep site, titles, zones, watermarks, user data (plus what was added),
 *   expiry info, flags and the section's events, text-in and GPS; OBEG = the section's first spot,
 *   EXPS = the time of the copy. METADATA written (begin, append, end) goes to the target set by
 *   setPrivacyMetaContextTargetFilePath (else the opened clip): at the end it is rewritten into the
 *   clip files already at that path and its sections, and a later copy to that path ends every
 *   section with it. Elements get header version 3, items of the older calls version 0.
 *   Scopes of a scope list break where the chosen cameras have no frame for more than 5 seconds.
 * FILES WRITTEN: only at the paths given, their sections, and a clip player set with
 *   setClipPlayerSource (copied into the copy's folder); a metadata rewrite is made as
 *   "<clip>.meta~" beside the clip and renamed over it (removed on failure), so a clip that is
 *   open keeps reading the file it opened.
 */
#define _GNU_SOURCE
#include <dirent.h>
#include <fcntl.h>
#include <pthread.h>
#include <stdbool.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

#include "standin_text.h"
#include "standin_time.h"

#define EXPORT __attribute__((visibility("default")))

typedef void (*LISTENER)(int32_t h, uintptr_t w, intptr_t l);
typedef void *(*FN_ALLOC)(uint32_t size);

/* ---- structs shared with the C# side (see the C# structs of the same names) ---- */
typedef struct { int32_t has; uint8_t mount, lens; int16_t fov; uint32_t cx, cy, rx, ry; int32_t rois; } FISHEYE;
typedef struct {
	SPOT spot; void *data; uint32_t length; int32_t display; uint16_t width, height;
	uint8_t hostCamera, streamId, frameType, decoder, field, volHeader; uint16_t title[64]; FISHEYE fishEye;
} FRAME;
_Static_assert(sizeof(FRAME) == 208, "FRAME layout");
typedef struct { void *content; uint32_t length; FN_ALLOC fnAlloc; } STRING_VL;
typedef struct { STRING_VL text; int32_t pos; uint32_t color, outline; } OSD_WATER_MARK;
typedef struct { float l, t, r, b; } RECT_F;
typedef struct { RECT_F *content; uint32_t length; FN_ALLOC fnAlloc; } RECT_F_ARRAY;
typedef struct { int32_t channel; RECT_F_ARRAY rects; } PRIVACY_ZONE_INFO;
typedef struct { char address[256]; uint16_t port; } SERVER_INFO;
typedef struct { SERVER_INFO *content; uint32_t length; FN_ALLOC fnAlloc; } SERVER_INFO_ARRAY;
typedef struct { uint64_t time; SERVER_INFO_ARRAY internal, external; } CLIP_TIME_EXPIRATION_INFO_EX;
typedef struct { int32_t count; int32_t *cameras; } CAMERA_LIST;
typedef struct { STRING_VL password, path; CAMERA_LIST cameras; int64_t begin, end; } CLIP_COPY_OPTION;
typedef struct { int32_t count; int32_t *channels; } PARAM_CHANNEL_SET;
typedef struct { SPOT spot; int32_t cameraIndex; } ROLLBACK_INFO;
typedef struct { uint32_t count; void *items; } LIST;	/* SCOPE_LIST, SPOT_LIST, PARAM_DATELIST, PARAMS_TIMEHOURLIST */
typedef struct { uint32_t seg; uint8_t hours[24]; } TIMEHOUR;
typedef struct { int32_t progress, step; } PROGRESS;
typedef struct { void *data; uint32_t length, count; int32_t alignment, completed; double progress; int32_t step; } PARAMS_CLIPCOPY_EX;
typedef struct { uint64_t begin, end; uint32_t size; int32_t status; } PARAMS_CLIPCOPYSIZE;
typedef struct { int64_t begin, end; uint64_t size; int8_t status; } PARAMS_CLIPCOPYSIZE_EX;
typedef struct { int32_t instance, section, total; } CLIP_COPY_SECTION;
typedef struct { int32_t contextId, ec, generation; } CLIP_COPY_ERROR_INFO;
typedef struct { void *buf; int32_t len; int32_t display; } PARAM_BINARY_FRAME;
typedef struct { const char *content; int32_t length; } PARAMS_LOG;
typedef struct { uint32_t productId; int32_t cameraCount; char name[64]; } STORAGE_MODEL_INFO;
typedef struct { uint64_t begin, end; uint8_t keys[10][64]; } EVENT_QUERY_CONDITION;
typedef struct { uint64_t begin, end; int32_t channelLength; uint8_t *types; } EVENT_QUERY_CONDITION_EX;
typedef struct { uint64_t begin, end; uint8_t channels[64]; } TEXTIN_QUERY_CONDITION;
typedef struct { uint64_t begin, end; uint8_t channels[64], recordCameras[64]; } TEXTIN_QUERY_CONDITION_EX;
typedef struct { uint64_t begin, end; } GPSDATA_QUERY_CONDITION;
#pragma pack(push, 1)
typedef struct { PRIVACY_ZONE_INFO *content; uint32_t length; FN_ALLOC fnAlloc; } PRIVACY_ZONE_INFO_ARRAY;	/* Pack = 1 in C# */
typedef struct { int32_t index, usage; int64_t begin, end; char productName[256]; } RECORDED_DEVICE_INFO;
typedef struct { uint8_t type, id; uint32_t recordCameras; SPOT spot; char label[32]; } PARAMS_LOGINFO;
typedef struct { uint8_t type; uint32_t recordCameras, dataSize; char *data; SPOT spot; } PARAMS_TEXTIN;
typedef struct { uint32_t dataSize; char *data; SPOT spot; } PARAMS_GPSDATA;
typedef struct { SPOT spot; int32_t resolution; uint32_t types[32]; } RECTIME;
typedef struct { uint32_t count; void *items; } PLIST;	/* the packed lists of the above */
#pragma pack(pop)

/* ---- last errors ---- */
enum {
	E_NONE = 0, E_PASSWORD = 3, E_SHORT_LIST = 4, E_NOT_CLIP = 5, E_NO_META = 6, E_WRITE = 9, E_META_SIZE = 10,
	E_NOT_OPENED = 11, E_CREATE = 13, E_NO_TARGET = 18, E_NO_FILE = 37, E_ARG = 87, E_END = 103,
	E_BUFFER = 122, E_CANCELED = 200
};
enum { C_PLAY, C_PAUSE, C_NEXT, C_PREV, C_FIRST, C_LAST, C_NEXT_FRM, C_PREV_FRM, C_FIRST_FRM, C_LAST_FRM, C_MOVE_TO, C_ROLLBACK };
enum { S_READY, S_RUNNING, S_STOPPING, S_POST, S_COMPLETED, S_CANCELED, S_TERMINATED };	/* CLIP_COPY_STATUS */

#define NCAM 256
#define FRM_HEAD 28
#define GAP_MS 5000
#define PAGE 32
#define MAX_PACE_MS 50

/* grows a (ptr, count) array by one element and returns its address */
#define PUSH(a, n) ((((n) & ((n) - 1)) == 0 ? (void)((a) = realloc((a), sizeof *(a) * ((n) ? 2 * (n) : 1))) : (void)0), memset(&(a)[(n)], 0, sizeof *(a)), &(a)[(n)++])

/* ---- time (TIME64 ordered encoding) ---- */
/* time cut to a resolution: 0 second, 1 minute, 2 hour, 3 day */
static uint64_t t_cut(uint64_t v, int res)
{
	static const int bits[4] = { 10, 16, 22, 27 };
	return v & ~((1ULL << bits[res < 0 || res > 3 ? 0 : res]) - 1);
}
static bool t_in(uint64_t t, uint64_t b, uint64_t e) { return (b == T_INVALID || t >= b) && (e == T_INVALID || t <= e); }

/* an end of a scope with no valid time is open */
static bool in_scope(const SPOT *s, const SCOPE *sc)
{
	return !sc || ((sc->b.time == T_INVALID || sp_cmp(s, &sc->b) >= 0) && (sc->e.time == T_INVALID || sp_cmp(s, &sc->e) <= 0));
}

/* ---- strings ---- */
static char *dupn(const void *p, size_t n) { char *s = malloc(n + 1); memcpy(s, p, n); s[n] = 0; return s; }
/* UTF-8 -> UTF-16 into out (cap units, 0-terminated when it fits); returns the units needed without the 0 */
static uint32_t u8to16(const char *s, uint16_t *out, uint32_t cap)
{
	uint32_t n = 0;
	const unsigned char *p = (const unsigned char *)(s ? s : "");
	while (*p) {
		uint32_t c = *p++;
		if (c >= 0xF0) { c = (c & 7) << 18; c |= (*p & 0x3F) << 12; if (*p) p++; c |= (*p & 0x3F) << 6; if (*p) p++; c |= *p & 0x3F; if (*p) p++; }
		else if (c >= 0xE0) { c = (c & 15) << 12; c |= (*p & 0x3F) << 6; if (*p) p++; c |= *p & 0x3F; if (*p) p++; }
		else if (c >= 0xC0) { c = (c & 31) << 6; c |= *p & 0x3F; if (*p) p++; }
		if (c >= 0x10000) {
			if (n + 1 < cap) out[n] = (uint16_t)(0xD800 + ((c - 0x10000) >> 10));
			n++;
			c = 0xDC00 + ((c - 0x10000) & 0x3FF);
		}
		if (n + 1 < cap) out[n] = (uint16_t)c;
		n++;
	}
	if (cap) out[n < cap ? n : cap - 1] = 0;
	return n;
}
static void fnv(uint64_t *h, const void *p, size_t n)
{
	for (size_t i = 0; i < n; i++) { *h ^= ((const unsigned char *)p)[i]; *h *= 1099511628211ULL; }
}
static void revise(const char *pw, char out[17])
{
	uint64_t h = 1469598103934665603ULL;
	fnv(&h, pw ? pw : "", pw ? strlen(pw) : 0);
	snprintf(out, 17, "%016llx", (unsigned long long)h);
}
/* copies s into a buffer from the caller's allocator (STRING_VL): UTF-8 plus a 0 byte */
static bool to_vl(STRING_VL *vl, const char *s)
{
	size_t n = strlen(s);
	char *p = vl->fnAlloc ? vl->fnAlloc((uint32_t)n + 1) : NULL;
	if (!p) return false;
	memcpy(p, s, n + 1);
	vl->content = p;
	vl->length = (uint32_t)n;
	return true;
}
static char *from_vl(const STRING_VL *vl) { return vl->content ? dupn(vl->content, vl->length) : strdup(""); }

/* ---- the contents of clip files ---- */
typedef struct { uint64_t time; uint32_t seg, tick, size; uint8_t cam, key; uint16_t w, h; int file; int64_t off; } FRM;
typedef struct { char *key, *val; } KV;
typedef struct { int32_t cam; uint32_t n; RECT_F *r; } ZONE;
typedef struct { int has; int32_t pos; uint32_t color, outline; char *text; } WMARK;
typedef struct { uint8_t external; uint16_t port; char *addr; } SRV;
typedef struct { uint64_t time; uint8_t type, cam, id; char *label; } EVT;
typedef struct { uint64_t time; uint8_t ch; uint32_t rec; char *text; } TXT;
typedef struct { uint64_t time; char *text; } GPSR;
typedef struct { int has; uint32_t version; int nfeat; int32_t *feat; char salt[33]; int n; char **elem; int32_t *type; } META;
typedef struct {
	int refs;
	int nfiles; char **files; int *fds; char **fsite;
	char *site; int has_site; char *password;
	uint8_t cam[NCAM]; char *title[NCAM];
	FISHEYE fe[NCAM];
	FRM *fr; int nfr;
	ZONE *zone; int nzone;
	WMARK wm[2];
	KV *ud; int nud; KV *unum; int nunum;
	int has_exp; uint64_t exp_time; SRV *srv; int nsrv;
	uint32_t flags;
	int has_obeg, has_exps; SPOT obeg, exps;
	EVT *ev; int nev; TXT *tx; int ntx; GPSR *gp; int ngp;
	META meta;
} SRC;

static const int32_t FEATURE_CAPS[] = { 1, 2, 3 };	/* metadata header features this library reads */

typedef struct { const uint8_t *p; uint32_t n; } CUR;
static uint64_t rdn(CUR *c, int bytes)
{
	uint64_t v = 0;
	for (int i = 0; i < bytes; i++) v |= (uint64_t)(c->n > (uint32_t)i ? c->p[i] : 0) << (8 * i);
	uint32_t k = c->n < (uint32_t)bytes ? c->n : (uint32_t)bytes;
	c->p += k; c->n -= k;
	return v;
}
static char *rds(CUR *c, uint32_t n) { if (n > c->n) n = c->n; char *s = dupn(c->p, n); c->p += n; c->n -= n; return s; }
static char *rest(CUR *c) { return rds(c, c->n); }
static float rdf(CUR *c) { uint32_t u = (uint32_t)rdn(c, 4); float f; memcpy(&f, &u, 4); return f; }
static uint32_t tag4(const char *t) { return (uint32_t)(uint8_t)t[0] | (uint32_t)(uint8_t)t[1] << 8 | (uint32_t)(uint8_t)t[2] << 16 | (uint32_t)(uint8_t)t[3] << 24; }

static void meta_free(META *m)
{
	for (int i = 0; i < m->n; i++) free(m->elem[i]);
	free(m->elem); free(m->type); free(m->feat);
	memset(m, 0, sizeof *m);
}
/* one metadata record into m */
static void meta_record(META *m, uint32_t tag, CUR *c)
{
	if (tag == tag4("MHDR")) {
		m->has = 1;
		m->version = (uint32_t)rdn(c, 4);
		uint32_t n = (uint32_t)rdn(c, 4);
		free(m->feat); m->feat = NULL; m->nfeat = 0;
		for (uint32_t i = 0; i < n; i++) *PUSH(m->feat, m->nfeat) = (int32_t)rdn(c, 4);
		char *salt = rds(c, 32);
		snprintf(m->salt, sizeof m->salt, "%s", salt);
		free(salt);
	} else {
		int32_t type = tag == tag4("MREC") ? (int32_t)rdn(c, 4) : 0;
		int n = m->n;
		*PUSH(m->elem, m->n) = rest(c);
		m->n = n;
		*PUSH(m->type, m->n) = type;
	}
}
static bool is_meta_tag(uint32_t t) { return t == tag4("MHDR") || t == tag4("MELM") || t == tag4("MREC"); }

static char *find_kv(KV *a, int n, const char *key)
{
	for (int i = n - 1; i >= 0; i--) if (!strcmp(a[i].key, key)) return a[i].val;
	return NULL;
}

/* Reads a clip file into src (appending, so a folder merges its files). meta_only skips all but
 * SITE, PASS and the metadata. Returns false when the file is missing or is no clip file. */
static bool src_load(SRC *src, const char *path, bool meta_only)
{
	FILE *f = fopen(path, "rb");
	char magic[8];
	if (!f) return false;
	if (fread(magic, 1, 8, f) != 8 || memcmp(magic, "TDSCLIP1", 8)) { fclose(f); return false; }
	int file = src->nfiles;
	*PUSH(src->files, src->nfiles) = strdup(path);
	src->nfiles = file; *PUSH(src->fds, src->nfiles) = meta_only ? -1 : open(path, O_RDONLY);
	src->nfiles = file; *PUSH(src->fsite, src->nfiles) = NULL;
	uint8_t hd[8];
	while (fread(hd, 1, 8, f) == 8) {
		CUR h = { hd, 8 };
		uint32_t tag = (uint32_t)rdn(&h, 4), len = (uint32_t)rdn(&h, 4);
		if (tag == tag4("FRM ")) {
			uint8_t fh[FRM_HEAD];
			if (len < FRM_HEAD || fread(fh, 1, FRM_HEAD, f) != FRM_HEAD) break;
			if (!meta_only) {
				CUR c = { fh, FRM_HEAD };
				FRM *r = PUSH(src->fr, src->nfr);
				r->time = rdn(&c, 8); r->seg = (uint32_t)rdn(&c, 4); r->tick = (uint32_t)rdn(&c, 4);
				r->cam = (uint8_t)rdn(&c, 1); r->key = (uint8_t)rdn(&c, 1); r->w = (uint16_t)rdn(&c, 2); r->h = (uint16_t)rdn(&c, 2);
				rdn(&c, 2); r->size = (uint32_t)rdn(&c, 4);
				if (r->size > len - FRM_HEAD) r->size = len - FRM_HEAD;
				r->file = file; r->off = ftell(f);
				src->cam[r->cam] = 1;
			}
			fseek(f, len - FRM_HEAD, SEEK_CUR);
			continue;
		}
		bool want = !meta_only || tag == tag4("SITE") || tag == tag4("PASS") || is_meta_tag(tag);
		if (!want) { fseek(f, len, SEEK_CUR); continue; }
		uint8_t *p = malloc(len ? len : 1);
		if (fread(p, 1, len, f) != len) { free(p); break; }
		CUR c = { p, len };
		if (tag == tag4("SITE")) {
			char *s = rest(&c);
			src->fsite[file] = strdup(s);
			if (!src->has_site) { src->site = s; src->has_site = 1; } else free(s);
		} else if (tag == tag4("PASS")) { if (!src->password) src->password = rest(&c); }
		else if (tag == tag4("CAM ")) {
			uint32_t cam = (uint32_t)rdn(&c, 4);
			if (cam < NCAM - 1) { src->cam[cam] = 1; free(src->title[cam]); src->title[cam] = rest(&c); }
		} else if (tag == tag4("FEYE")) {
			uint32_t cam = (uint32_t)rdn(&c, 4);
			FISHEYE e = { .has = 1, .mount = (uint8_t)rdn(&c, 4) };
			e.cx = (uint32_t)rdn(&c, 4); e.cy = (uint32_t)rdn(&c, 4); e.rx = (uint32_t)rdn(&c, 4); e.ry = (uint32_t)rdn(&c, 4);
			if (cam < NCAM - 1) src->fe[cam] = e;
		} else if (tag == tag4("ZONE")) {
			ZONE *z = PUSH(src->zone, src->nzone);
			z->cam = (int32_t)rdn(&c, 4);
			uint32_t n = (uint32_t)rdn(&c, 4);
			z->r = calloc(n ? n : 1, sizeof *z->r);
			for (uint32_t i = 0; i < n && c.n >= 16; i++, z->n++) { z->r[i].l = rdf(&c); z->r[i].t = rdf(&c); z->r[i].r = rdf(&c); z->r[i].b = rdf(&c); }
		} else if (tag == tag4("WMRK")) {
			uint32_t k = (uint32_t)rdn(&c, 4);
			if (k < 2) {
				WMARK *w = &src->wm[k];
				free(w->text);
				w->has = 1; w->pos = (int32_t)rdn(&c, 4); w->color = (uint32_t)rdn(&c, 4); w->outline = (uint32_t)rdn(&c, 4); w->text = rest(&c);
			}
		} else if (tag == tag4("UDAT")) {
			KV *kv = PUSH(src->ud, src->nud);
			kv->key = rds(&c, (uint32_t)rdn(&c, 4)); kv->val = rest(&c);
		} else if (tag == tag4("UNUM")) {
			KV *kv = PUSH(src->unum, src->nunum);
			char num[16]; snprintf(num, sizeof num, "%u", (uint32_t)rdn(&c, 4));
			kv->key = strdup(num); kv->val = rest(&c);
		} else if (tag == tag4("EXPI")) {
			src->has_exp = 1; src->exp_time = rdn(&c, 8);
			uint32_t n = (uint32_t)rdn(&c, 4);
			for (uint32_t i = 0; i < n && c.n >= 8; i++) {
				SRV *s = PUSH(src->srv, src->nsrv);
				s->external = (uint8_t)rdn(&c, 1); rdn(&c, 1); s->port = (uint16_t)rdn(&c, 2);
				s->addr = rds(&c, (uint32_t)rdn(&c, 4));
			}
		} else if (tag == tag4("FLAG")) src->flags |= (uint32_t)rdn(&c, 4);
		else if (tag == tag4("OBEG") || tag == tag4("EXPS")) {
			SPOT s; s.time = rdn(&c, 8); s.seg = (uint32_t)rdn(&c, 4); s.tick = (uint32_t)rdn(&c, 4);
			if (tag == tag4("OBEG")) { if (!src->has_obeg) { src->obeg = s; src->has_obeg = 1; } }
			else if (!src->has_exps) { src->exps = s; src->has_exps = 1; }
		} else if (tag == tag4("EVNT")) {
			EVT *e = PUSH(src->ev, src->nev);
			e->time = rdn(&c, 8); e->type = (uint8_t)rdn(&c, 1); e->cam = (uint8_t)rdn(&c, 1); e->id = (uint8_t)rdn(&c, 1); rdn(&c, 1);
			e->label = rest(&c);
		} else if (tag == tag4("TXIN")) {
			TXT *t = PUSH(src->tx, src->ntx);
			t->time = rdn(&c, 8); t->ch = (uint8_t)rdn(&c, 1); rdn(&c, 3); t->rec = (uint32_t)rdn(&c, 4); t->text = rest(&c);
		} else if (tag == tag4("GPS ")) {
			GPSR *g = PUSH(src->gp, src->ngp);
			g->time = rdn(&c, 8); g->text = rest(&c);
		} else if (is_meta_tag(tag) && file == 0)
			meta_record(&src->meta, tag, &c);
		free(p);
	}
	fclose(f);
	return true;
}

static int frm_cmp(const void *a, const void *b)
{
	const FRM *x = a, *y = b;
	SPOT s = { x->seg, x->time, x->tick }, t = { y->seg, y->time, y->tick };
	int c = sp_cmp(&s, &t);
	if (c) return c;
	if (x->cam != y->cam) return x->cam < y->cam ? -1 : 1;
	if (x->file != y->file) return x->file < y->file ? -1 : 1;
	return x->off < y->off ? -1 : x->off > y->off;
}
static int u64_cmp(const void *a, const void *b) { uint64_t x = *(const uint64_t *)a, y = *(const uint64_t *)b; return x < y ? -1 : x > y; }
static int evt_cmp(const void *a, const void *b) { return u64_cmp(&((const EVT *)a)->time, &((const EVT *)b)->time); }
static int txt_cmp(const void *a, const void *b) { return u64_cmp(&((const TXT *)a)->time, &((const TXT *)b)->time); }
static int gps_cmp(const void *a, const void *b) { return u64_cmp(&((const GPSR *)a)->time, &((const GPSR *)b)->time); }

static void src_sort(SRC *s)
{
	qsort(s->fr, (size_t)s->nfr, sizeof *s->fr, frm_cmp);
	qsort(s->ev, (size_t)s->nev, sizeof *s->ev, evt_cmp);
	qsort(s->tx, (size_t)s->ntx, sizeof *s->tx, txt_cmp);
	qsort(s->gp, (size_t)s->ngp, sizeof *s->gp, gps_cmp);
}

static void src_free(SRC *s)
{
	if (!s) return;
	for (int i = 0; i < s->nfiles; i++) { free(s->files[i]); free(s->fsite[i]); if (s->fds[i] >= 0) close(s->fds[i]); }
	free(s->files); free(s->fds); free(s->fsite);
	free(s->site); free(s->password);
	for (int i = 0; i < NCAM; i++) free(s->title[i]);
	free(s->fr);
	for (int i = 0; i < s->nzone; i++) free(s->zone[i].r);
	free(s->zone);
	free(s->wm[0].text); free(s->wm[1].text);
	for (int i = 0; i < s->nud; i++) { free(s->ud[i].key); free(s->ud[i].val); }
	for (int i = 0; i < s->nunum; i++) { free(s->unum[i].key); free(s->unum[i].val); }
	free(s->ud); free(s->unum);
	for (int i = 0; i < s->nsrv; i++) free(s->srv[i].addr);
	free(s->srv);
	for (int i = 0; i < s->nev; i++) free(s->ev[i].label);
	for (int i = 0; i < s->ntx; i++) free(s->tx[i].text);
	for (int i = 0; i < s->ngp; i++) free(s->gp[i].text);
	free(s->ev); free(s->tx); free(s->gp);
	meta_free(&s->meta);
	free(s);
}
static void src_release(SRC *s) { if (s && __atomic_sub_fetch(&s->refs, 1, __ATOMIC_ACQ_REL) == 0) src_free(s); }
static SRC *src_retain(SRC *s) { if (s) __atomic_add_fetch(&s->refs, 1, __ATOMIC_ACQ_REL); return s; }

/* SITE, PASS and metadata of the clip at path; NULL with *err set when there is none */
static SRC *header_of(const char *path, int *err)
{
	struct stat st;
	SRC *s = calloc(1, sizeof *s);
	s->refs = 1;
	if (!path || stat(path, &st) != 0) { *err = E_NO_FILE; src_free(s); return NULL; }
	if (!src_load(s, path, true)) { *err = E_NOT_CLIP; src_free(s); return NULL; }
	return s;
}
/* the revised password opens the clip's metadata */
static bool meta_password_ok(const SRC *s, const char *revised)
{
	if (!s->password || !*s->password) return true;
	return revised && !strcmp(revised, s->password);
}

static SPOT frm_spot(const FRM *f) { SPOT s = { f->seg, f->time, f->tick }; return s; }
static uint8_t *frm_data(const SRC *s, const FRM *f)
{
	uint8_t *d = malloc(f->size ? f->size : 1);
	if (f->size && pread(s->fds[f->file], d, f->size, f->off) != (ssize_t)f->size) memset(d, 0, f->size);
	return d;
}

/* ---- instances ---- */
typedef struct { int cmd; SPOT spot; bool forward; } PCMD;
typedef struct { int first, last; SCOPE scope; uint64_t size; } SECT;
typedef struct { int kind; SCOPE scope; uint8_t cams[NCAM]; uint32_t split; char *password; } JOB;
enum { J_SCOPES, J_MEASURE, J_SIZE, J_COPY };
typedef struct {
	int used;
	uint8_t cams[NCAM]; SCOPE scope; uint32_t split;
	int *idx; int nidx; SECT *sec; int nsec;
	KV *ud; int nud; int adding;
} CTX;
#define NCTX 8

typedef struct {
	int handle;
	pthread_mutex_t mu;
	pthread_cond_t cv;
	LISTENER cb[66];
	int err;
	int log_level;
	SRC *src; int opened, connected, pw_ok;
	char *path; char *device;
	/* player */
	uint8_t sel[NCAM];
	SCOPE pscope; int has_pscope;
	int play_opts, serialized;
	pthread_t pth; int p_started, p_quit, p_playing, p_cur;
	PCMD pq[32]; int pq_n;
	/* frame loader */
	pthread_t fl_thread; volatile int fl_running, fl_paused, fl_stop, fl_include;
	/* clip copy */
	pthread_t cth; int c_started, c_quit;
	JOB jq[16]; int jq_n;
	volatile int c_busy, c_cancel, c_pause, c_paused_ack;
	int c_instance;
	uint8_t c_cams[NCAM]; SCOPE c_scope; uint32_t c_split; char *c_password; char *c_path;
	int *c_idx; int c_nidx; SECT *c_sec; int c_nsec;
	KV *add_ud; int nadd_ud; KV *pend_ud; int npend_ud; int adding;
	char *player_path;
	char *c_writing;	/* the section file being written */
	CTX ctx[NCTX];
	/* metadata */
	int meta_oem;
	char *mw_target; int mw_active; META mw; uint64_t mw_max, mw_bytes;
	char *pend_path; META pend;
	META rd; int rd_active, rd_pos;
	char *mctx_path;
	/* queries */
	int q_pos[5];
	EVT *q_ev; int q_nev;
} INST;

#define MAXH 4096
static INST *g_inst[MAXH];
static int g_next = 1;
static pthread_mutex_t g_mu = PTHREAD_MUTEX_INITIALIZER;
static int g_internal_decoder;

static INST *get(int h) { return h > 0 && h < MAXH ? g_inst[h] : NULL; }
#define ENTER(ret) INST *s = get(h); if (!s) return ret; s->err = E_NONE
#define FAIL(e, ret) do { s->err = (e); return ret; } while (0)

static void fire(INST *s, int id, uintptr_t w, const void *l)
{
	LISTENER f = id >= 0 && id < 66 ? s->cb[id] : NULL;
	if (f) f(s->handle, w, (intptr_t)l);
}
static void log_msg(INST *s, const char *what, const char *arg)
{
	if (s->log_level <= 0) return;
	char line[512];
	PARAMS_LOG p = { line, snprintf(line, sizeof line, "%s %s", what, arg ? arg : "") };
	if (p.length > (int)sizeof line - 1) p.length = sizeof line - 1;
	fire(s, 30, 0, &p);
}
/* the data source: the opened clip or the connected recorder */
static SRC *src_of(INST *s) { return s->src; }
static bool has_cam(const SRC *src, int c) { return c >= 0 && c < NCAM - 1 && src->cam[c]; }
static const char *title_of(const SRC *src, int cam, char def[16])
{
	snprintf(def, 16, "CAM%03d", cam);	/* as Clip names a camera without its title */
	return src->title[cam] && *src->title[cam] ? src->title[cam] : def;
}

EXPORT int storage_initialize(void)
{
	INST *s = calloc(1, sizeof *s);
	pthread_mutex_init(&s->mu, NULL);
	pthread_cond_init(&s->cv, NULL);
	s->fl_include = 1;
	pthread_mutex_lock(&g_mu);
	int h = g_next < MAXH ? g_next++ : -1;
	if (h > 0) g_inst[h] = s;
	pthread_mutex_unlock(&g_mu);
	if (h < 0) { free(s); return -1; }
	s->handle = h;
	return h;
}
EXPORT void storage_startup(int h) { ENTER(); }
EXPORT int storage_getLastError(int h) { INST *s = get(h); return s ? s->err : E_NOT_OPENED; }
EXPORT int storage_enableLog(int h, int level) { ENTER(E_NOT_OPENED); s->log_level = level; return E_NONE; }
EXPORT void storage_register_callback(int h, uint32_t id, LISTENER fn) { ENTER(); if (id < 66) s->cb[id] = fn; }
EXPORT void storage_setInternalUseOfDecoder(bool enable) { g_internal_decoder = enable; }
EXPORT int storage_getFrameDataOffset(void *data) { (void)data; return 0; /* frame data is raw pixels from its first byte */ }

static void stop_workers(INST *s);
static void drop_source(INST *s)
{
	stop_workers(s);
	src_release(s->src);
	s->src = NULL;
	s->opened = s->connected = 0;
	free(s->path); s->path = NULL;
	free(s->device); s->device = NULL;
	free(s->c_idx); s->c_idx = NULL; s->c_nidx = 0;
	free(s->c_sec); s->c_sec = NULL; s->c_nsec = 0;
	if (s->rd_active) meta_free(&s->rd);
	s->rd_active = 0;
	free(s->q_ev); s->q_ev = NULL; s->q_nev = 0;
}
/* a new source: every camera selected, the play scope the whole source, the player before its start */
static void take_source(INST *s, SRC *src)
{
	s->src = src;
	for (int c = 0; c < NCAM; c++) s->sel[c] = src->cam[c];
	s->has_pscope = 0;
	s->p_cur = -1;
	memset(s->q_pos, 0, sizeof s->q_pos);
}

EXPORT bool storage_close(int h)
{
	ENTER(false);
	if (!s->opened) FAIL(E_NOT_OPENED, false);
	log_msg(s, "close", s->path);
	drop_source(s);
	fire(s, 3, 0, NULL);
	return true;
}
EXPORT bool storage_disconnect(int h)
{
	ENTER(false);
	if (!s->connected) FAIL(E_NOT_OPENED, false);
	log_msg(s, "disconnect", s->device);
	drop_source(s);
	fire(s, 1, 0, NULL);
	return true;
}
EXPORT void storage_cleanup(int h)
{
	ENTER();
	drop_source(s);
}
EXPORT void storage_finalize(int h)
{
	ENTER();
	drop_source(s);
	pthread_mutex_lock(&g_mu);
	g_inst[h] = NULL;
	pthread_mutex_unlock(&g_mu);
	for (int i = 0; i < NCTX; i++) { free(s->ctx[i].idx); free(s->ctx[i].sec); }
	meta_free(&s->mw); meta_free(&s->pend);
	free(s->mw_target); free(s->pend_path); free(s->mctx_path); free(s->c_password); free(s->c_path); free(s->player_path);
	free(s);
}

EXPORT bool storage_open(int h, const uint16_t *path)
{
	ENTER(false);
	char *p = u16to8(path);
	struct stat st;
	if (!p || !*p || stat(p, &st) != 0 || !S_ISREG(st.st_mode)) {
		int e = p && *p ? E_NO_FILE : E_ARG;
		free(p);
		FAIL(e, false);
	}
	SRC *src = calloc(1, sizeof *src);
	src->refs = 1;
	if (!src_load(src, p, false)) { src_free(src); free(p); FAIL(E_NOT_CLIP, false); }
	src_sort(src);
	if (s->opened) storage_close(h);
	if (s->connected) storage_disconnect(h);
	take_source(s, src);
	s->err = E_NONE;
	if (!src->has_site) {
		uint8_t proceed = 1;
		fire(s, 38, 0, &proceed);
		if (!proceed) { s->src = NULL; src_release(src); free(p); FAIL(4, false); }
	}
	if ((src->password && *src->password) || src->meta.has) {
		s->pw_ok = 0;
		fire(s, 28, 0, NULL);
		if (!s->pw_ok) { s->src = NULL; src_release(src); free(p); FAIL(E_PASSWORD, false); }
	}
	s->opened = 1;
	s->path = p;
	log_msg(s, "open", p);
	fire(s, 2, 0, NULL);
	s->err = E_NONE;
	return true;
}
EXPORT bool storage_isOpened(int h) { ENTER(false); return s->opened; }

EXPORT bool storage_checkClipPassword(int h, const uint16_t *password)
{
	ENTER(false);
	SRC *src = src_of(s);
	if (!src) FAIL(E_NOT_OPENED, false);
	bool ok = !src->password || !*src->password;
	if (!ok) {
		char want[64];
		snprintf(want, sizeof want, "%s%s", src->password, src->meta.has ? src->meta.salt : "");
		char *pw = u16to8(password);
		ok = pw && !strcmp(pw, want);
		free(pw);
	}
	if (!ok) {
		fire(s, 29, 0, NULL);
		FAIL(E_PASSWORD, false);
	}
	s->pw_ok = 1;
	return true;
}
EXPORT bool storage_reviseClipPassword(int h, const uint16_t *password, STRING_VL *revised)
{
	ENTER(false);
	char *pw = u16to8(password), r[17];
	revise(pw, r);
	free(pw);
	if (!to_vl(revised, r)) FAIL(E_ARG, false);
	return true;
}

/* the recorder: every clip file directly in the folder, in name order */
static int name_cmp(const void *a, const void *b) { return strcmp(*(char *const *)a, *(char *const *)b); }
EXPORT bool storage_connect(int h, const uint16_t *name)
{
	ENTER(false);
	char *dir = u16to8(name);
	DIR *d = dir ? opendir(dir) : NULL;
	if (!d) { free(dir); FAIL(E_NO_FILE, false); }
	char **names = NULL; int n = 0;
	struct dirent *e;
	while ((e = readdir(d))) {
		char *full; struct stat st;
		if (asprintf(&full, "%s/%s", dir, e->d_name) < 0) continue;
		if (stat(full, &st) == 0 && S_ISREG(st.st_mode)) *PUSH(names, n) = full; else free(full);
	}
	closedir(d);
	qsort(names, (size_t)n, sizeof *names, name_cmp);
	SRC *src = calloc(1, sizeof *src);
	src->refs = 1;
	for (int i = 0; i < n; i++) { src_load(src, names[i], false); free(names[i]); }
	free(names);
	if (!src->nfiles) { src_free(src); free(dir); FAIL(E_NO_FILE, false); }
	src_sort(src);
	if (s->opened) storage_close(h);
	if (s->connected) storage_disconnect(h);
	take_source(s, src);
	s->connected = 1;
	s->device = dir;
	log_msg(s, "connect", dir);
	fire(s, 0, 0, NULL);
	s->err = E_NONE;
	return true;
}
EXPORT bool storage_isConnected(int h) { ENTER(false); return s->connected; }

EXPORT bool storage_getType(int h, int *generation)
{
	ENTER(false);
	if (!s->src) FAIL(E_NOT_OPENED, false);
	*generation = s->opened ? 1 : 3;	/* 1 for a clip file (App's ClipGeneration.VMS_FILE), V3 for a recorder */
	return true;
}
EXPORT bool storage_isSupport(int h, int type) { ENTER(false); (void)type; if (!s->src) FAIL(E_NOT_OPENED, false); return true; }
EXPORT int storage_getTickType(int h)
{
	ENTER(0);
	SRC *src = src_of(s);
	for (int i = 0; src && i < src->nfr; i++) if (src->fr[i].tick != ID_INVALID) return 1;
	return 0;
}
EXPORT bool storage_isMobileDeviceStorage(int h, int *error)
{
	ENTER(false);
	if (!s->src) { *error = E_NOT_OPENED; FAIL(E_NOT_OPENED, false); }
	*error = 0;
	return (s->src->flags & 1) != 0;
}
EXPORT bool storage_hasGPSData(int h, int *error)
{
	ENTER(false);
	if (!s->src) { *error = E_NOT_OPENED; FAIL(E_NOT_OPENED, false); }
	*error = 0;
	return (s->src->flags & 2) != 0 || s->src->ngp > 0;
}
EXPORT bool storage_getStorageModelInfo(int h, STORAGE_MODEL_INFO *info)
{
	ENTER(false);
	SRC *src = src_of(s);
	if (!src) FAIL(E_NOT_OPENED, false);
	memset(info, 0, sizeof *info);
	info->productId = (uint32_t)src->nfiles;
	for (int c = 0; c < NCAM; c++) info->cameraCount += src->cam[c];
	snprintf(info->name, sizeof info->name, "%s", src->site ? src->site : "");
	return true;
}

/* ---- cameras ---- */
static bool fill_flags(INST *s, uint8_t *buf, int *len, bool strict)
{
	SRC *src = src_of(s);
	if (!src) FAIL(E_NOT_OPENED, false);
	int need = 0;
	for (int c = 0; c < NCAM; c++) if (src->cam[c]) need = c + 1;
	if (*len < need && strict) { *len = need; FAIL(E_SHORT_LIST, false); }
	for (int c = 0; c < *len; c++) buf[c] = c < NCAM && src->cam[c];
	*len = need;
	return true;
}
EXPORT bool storage_getCameraList(int h, uint8_t *cams) { ENTER(false); int n = 32; return fill_flags(s, cams, &n, false); }
EXPORT bool storage_getChannelList(int h, uint8_t *chs) { ENTER(false); int n = 32; return fill_flags(s, chs, &n, false); }
EXPORT bool storage_getCameraListEx(int h, uint8_t *cams, int *len) { ENTER(false); return fill_flags(s, cams, len, true); }
EXPORT bool storage_getChannelListEx(int h, uint8_t *chs, int *len) { ENTER(false); return fill_flags(s, chs, len, true); }
EXPORT int storage_getCameraCount(int h)
{
	ENTER(0);
	int n = 0;
	for (int c = 0; s->src && c < NCAM; c++) n += s->src->cam[c];
	return n;
}
EXPORT int storage_getChannelCount(int h) { return storage_getCameraCount(h); }
EXPORT void storage_getCameraTitle(int h, int camera, uint16_t *buf, uint32_t *len)
{
	ENTER();
	SRC *src = src_of(s);
	if (!src) { s->err = E_NOT_OPENED; return; }
	if (!has_cam(src, camera)) { s->err = E_ARG; return; }
	char def[16];
	const char *t = title_of(src, camera, def);
	uint32_t need = u8to16(t, NULL, 0) + 1;
	if (*len < need) { *len = need; s->err = E_BUFFER; return; }
	u8to16(t, buf, *len);
	*len = need;
}

/* camera selection of the player (audio channels are not kept: the format has no audio) */
static void move_position(INST *s, const SPOT *spot);
static bool select_cams(INST *s, const uint8_t *cams, int len, const ROLLBACK_INFO *rbi)
{
	SRC *src = src_of(s);
	if (!src) FAIL(E_NOT_OPENED, false);
	uint8_t sel[NCAM] = { 0 };
	int n = 0;
	for (int c = 0; cams && c < len && c < NCAM; c++) if (cams[c] && src->cam[c]) { sel[c] = 1; n++; }
	if (!n) FAIL(E_ARG, false);
	pthread_mutex_lock(&s->mu);
	memcpy(s->sel, sel, sizeof sel);
	pthread_mutex_unlock(&s->mu);
	if (rbi && rbi->spot.time != T_INVALID) move_position(s, &rbi->spot);
	return true;
}
EXPORT bool storage_setCameraList(int h, const uint8_t *c, int len, ROLLBACK_INFO *rbi) { ENTER(false); return select_cams(s, c, len, rbi); }
EXPORT bool storage_setCameraList_v2(int h, const uint8_t *c, int len, ROLLBACK_INFO *rbi, bool reload) { ENTER(false); (void)reload; return select_cams(s, c, len, rbi); }
EXPORT bool storage_setCameraListEx(int h, const uint8_t *c, int *len, ROLLBACK_INFO *rbi) { ENTER(false); return select_cams(s, c, *len, rbi); }
EXPORT bool storage_setCameraListEx_v2(int h, const uint8_t *c, int *len, ROLLBACK_INFO *rbi, bool reload) { ENTER(false); (void)reload; return select_cams(s, c, *len, rbi); }
EXPORT bool storage_setCameraAndAudioList(int h, const uint8_t *c, const uint8_t *a, int cl, int al, ROLLBACK_INFO *rbi)
{ ENTER(false); (void)a; (void)al; return select_cams(s, c, cl, rbi); }
EXPORT bool storage_setCameraAndAudioList_v2(int h, const uint8_t *c, const uint8_t *a, int cl, int al, ROLLBACK_INFO *rbi, bool reload, bool noAudio)
{ ENTER(false); (void)a; (void)al; (void)reload; (void)noAudio; return select_cams(s, c, cl, rbi); }
EXPORT bool storage_setCameraAndAudioListEx(int h, const uint8_t *c, const uint8_t *a, int *cl, int *al, ROLLBACK_INFO *rbi)
{ ENTER(false); (void)a; (void)al; return select_cams(s, c, *cl, rbi); }
EXPORT bool storage_setCameraAndAudioListEx_v2(int h, const uint8_t *c, const uint8_t *a, int *cl, int *al, ROLLBACK_INFO *rbi, bool reload, bool noAudio)
{ ENTER(false); (void)a; (void)al; (void)reload; (void)noAudio; return select_cams(s, c, *cl, rbi); }

/* ---- clip properties ---- */
static bool site_len(INST *s, uint32_t *len)
{
	SRC *src = src_of(s);
	if (!src) FAIL(E_NOT_OPENED, false);
	*len = u8to16(src->site, NULL, 0) + 1;
	return true;
}
EXPORT bool storage_checkClipSiteName(int h, uint32_t *len) { ENTER(false); return site_len(s, len); }
EXPORT bool storage_getClipSiteName(int h, uint16_t *buf)
{
	ENTER(false);
	uint32_t n;
	if (!site_len(s, &n)) return false;
	u8to16(s->src->site, buf, n);
	return true;
}
/* user data of the source; for a context, what was added to it goes over the source's */
static const char *user_data(INST *s, CTX *x, const char *key)
{
	const char *v = x ? find_kv(x->ud, x->nud, key) : NULL;
	return v ? v : s->src ? find_kv(s->src->ud, s->src->nud, key) : NULL;
}
static bool ud_len(INST *s, CTX *x, const uint16_t *key, uint32_t *len)
{
	if (!s->src) FAIL(E_NOT_OPENED, false);
	char *k = u16to8(key);
	const char *v = k ? user_data(s, x, k) : NULL;
	free(k);
	if (!v) FAIL(E_ARG, false);
	*len = u8to16(v, NULL, 0) + 1;
	return true;
}
static bool ud_get(INST *s, CTX *x, const uint16_t *key, uint16_t *buf)
{
	uint32_t n;
	if (!ud_len(s, x, key, &n)) return false;
	char *k = u16to8(key);
	u8to16(user_data(s, x, k), buf, n);
	free(k);
	return true;
}
static CTX *ctx_of(INST *s, uint32_t id) { return id < NCTX && s->ctx[id].used ? &s->ctx[id] : NULL; }
EXPORT bool storage_checkClipUserData(int h, const uint16_t *key, uint32_t *len) { ENTER(false); return ud_len(s, NULL, key, len); }
EXPORT bool storage_getClipUserData(int h, const uint16_t *key, uint16_t *buf) { ENTER(false); return ud_get(s, NULL, key, buf); }
EXPORT bool storage_contextCheckClipUserData(int h, uint32_t id, const uint16_t *key, uint32_t *len)
{ ENTER(false); CTX *x = ctx_of(s, id); if (!x) FAIL(E_ARG, false); return ud_len(s, x, key, len); }
EXPORT bool storage_contextGetClipUserData(int h, uint32_t id, const uint16_t *key, uint16_t *buf)
{ ENTER(false); CTX *x = ctx_of(s, id); if (!x) FAIL(E_ARG, false); return ud_get(s, x, key, buf); }
EXPORT bool storage_getClipUserDataByNumber(int h, uint32_t number, STRING_VL *value)
{
	ENTER(false);
	if (!s->src) FAIL(E_NOT_OPENED, false);
	char num[16];
	snprintf(num, sizeof num, "%u", number);
	const char *v = find_kv(s->src->unum, s->src->nunum, num);
	return v && to_vl(value, v);	/* none: false with no error */
}
/* user data added between begin and end goes into the next clip copy */
EXPORT void storage_beginAddClipUserData(int h) { ENTER(); s->adding = 1; }
EXPORT void storage_addClipUserData(int h, const uint16_t *key, const uint16_t *value)
{
	ENTER();
	if (!s->adding || !key) { s->err = E_ARG; return; }
	KV *kv = PUSH(s->pend_ud, s->npend_ud);
	kv->key = u16to8(key); kv->val = value ? u16to8(value) : strdup("");
}
EXPORT void storage_endAddClipUserData(int h)
{
	ENTER();
	for (int i = 0; i < s->npend_ud; i++) *PUSH(s->add_ud, s->nadd_ud) = s->pend_ud[i];
	free(s->pend_ud); s->pend_ud = NULL; s->npend_ud = 0;
	s->adding = 0;
}
EXPORT void storage_contextBeginAddClipUserData(int h, uint32_t id) { ENTER(); CTX *x = ctx_of(s, id); if (x) x->adding = 1; else s->err = E_ARG; }
EXPORT void storage_contextAddClipUserData(int h, uint32_t id, const uint16_t *key, const uint16_t *value)
{
	ENTER();
	CTX *x = ctx_of(s, id);
	if (!x || !x->adding || !key) { s->err = E_ARG; return; }
	KV *kv = PUSH(x->ud, x->nud);
	kv->key = u16to8(key); kv->val = value ? u16to8(value) : strdup("");
}
EXPORT void storage_contextEndAddClipUserData(int h, uint32_t id) { ENTER(); CTX *x = ctx_of(s, id); if (x) x->adding = 0; else s->err = E_ARG; }

static bool water_mark(INST *s, int kind, OSD_WATER_MARK *wm)
{
	if (!s->src) FAIL(E_NOT_OPENED, false);
	WMARK *w = &s->src->wm[kind];	/* none: an empty one (no text, zero colours) */
	if (!to_vl(&wm->text, w->has ? w->text : "")) FAIL(E_ARG, false);
	wm->pos = w->pos; wm->color = w->color; wm->outline = w->outline;
	return true;
}
EXPORT bool storage_getOsdWaterMark(int h, OSD_WATER_MARK *wm) { ENTER(false); return water_mark(s, 0, wm); }
EXPORT bool storage_getServiceOsdWaterMark(int h, OSD_WATER_MARK *wm) { ENTER(false); return water_mark(s, 1, wm); }

EXPORT bool storage_getPrivacyZoneInfo(int h, PRIVACY_ZONE_INFO_ARRAY *info)
{
	ENTER(false);
	SRC *src = src_of(s);
	if (!src) FAIL(E_NOT_OPENED, false);
	int cams[NCAM], n = 0;
	for (int c = 0; c < NCAM; c++)
		for (int i = 0; i < src->nzone; i++) if (src->zone[i].cam == c && src->zone[i].n) { cams[n++] = c; break; }
	info->length = 0;
	if (!n) return true;
	PRIVACY_ZONE_INFO *z = info->fnAlloc((uint32_t)n);
	if (!z) FAIL(E_ARG, false);
	for (int k = 0; k < n; k++) {
		uint32_t m = 0;
		for (int i = 0; i < src->nzone; i++) if (src->zone[i].cam == cams[k]) m += src->zone[i].n;
		RECT_F *r = z[k].rects.fnAlloc(m);
		z[k].channel = cams[k];
		for (int i = 0, j = 0; r && i < src->nzone; i++)
			if (src->zone[i].cam == cams[k]) for (uint32_t q = 0; q < src->zone[i].n; q++) r[j++] = src->zone[i].r[q];
		z[k].rects.content = r;
		z[k].rects.length = r ? m : 0;
	}
	info->content = z;
	info->length = (uint32_t)n;
	return true;
}

EXPORT bool storage_hasClipExpirationInfo(int h, int *error)
{
	ENTER(false);
	*error = s->src ? 0 : E_NOT_OPENED;
	if (!s->src) FAIL(E_NOT_OPENED, false);
	return s->src->has_exp;
}
EXPORT bool storage_getClipExpirationInfo(int h, const uint16_t *password, CLIP_TIME_EXPIRATION_INFO_EX *info, int *error)
{
	ENTER(false);
	SRC *src = src_of(s);
	*error = 0;
	if (!src) { *error = E_NOT_OPENED; FAIL(E_NOT_OPENED, false); }
	if (!src->has_exp) { *error = E_ARG; FAIL(E_ARG, false); }
	if (src->password && *src->password) {
		char *pw = u16to8(password), r[17];
		revise(pw, r);
		bool ok = pw && !strcmp(r, src->password);
		free(pw);
		if (!ok) { *error = E_PASSWORD; FAIL(E_PASSWORD, false); }
	}
	info->time = src->exp_time;
	for (int ext = 0; ext < 2; ext++) {
		SERVER_INFO_ARRAY *a = ext ? &info->external : &info->internal;
		uint32_t n = 0;
		for (int i = 0; i < src->nsrv; i++) n += src->srv[i].external == ext;
		a->length = 0;
		if (!n) continue;
		SERVER_INFO *p = a->fnAlloc(n);
		if (!p) continue;
		for (int i = 0, j = 0; i < src->nsrv; i++)
			if (src->srv[i].external == ext) {
				memset(&p[j], 0, sizeof p[j]);
				snprintf(p[j].address, sizeof p[j].address, "%s", src->srv[i].addr);
				p[j++].port = src->srv[i].port;
			}
		a->content = p;
		a->length = n;
	}
	return true;
}
EXPORT bool storage_getClipOriginalBeginSpot(int h, SPOT *spot)
{
	ENTER(false);
	SRC *src = src_of(s);
	if (!src) FAIL(E_NOT_OPENED, false);
	if (src->has_obeg) *spot = src->obeg;
	else if (src->nfr) *spot = frm_spot(&src->fr[0]);
	else return false;
	return true;
}
EXPORT bool storage_getClipCopyExportSpot(int h, SPOT *spot)
{
	ENTER(false);
	if (!s->src) FAIL(E_NOT_OPENED, false);
	if (!s->src->has_exps) return false;	/* never exported: false with no error */
	*spot = s->src->exps;
	return true;
}

/* ---- writing clip files ---- */
typedef struct { uint8_t *p; size_t n, cap; } BUF;
static void bput(BUF *b, const void *d, size_t n)
{
	if (b->n + n > b->cap) { b->cap = (b->n + n) * 2 + 64; b->p = realloc(b->p, b->cap); }
	memcpy(b->p + b->n, d, n);
	b->n += n;
}
static void bn(BUF *b, uint64_t v, int bytes) { uint8_t t[8]; for (int i = 0; i < bytes; i++) t[i] = (uint8_t)(v >> (8 * i)); bput(b, t, (size_t)bytes); }
static void bs(BUF *b, const char *s) { if (s) bput(b, s, strlen(s)); }
static void bspot(BUF *b, const SPOT *p) { bn(b, p->time, 8); bn(b, p->seg, 4); bn(b, p->tick, 4); }
/* writes b as one record and empties it */
static bool rec(FILE *f, const char *tag, BUF *b)
{
	uint8_t h[8];
	for (int i = 0; i < 4; i++) { h[i] = (uint8_t)tag[i]; h[4 + i] = (uint8_t)(b->n >> (8 * i)); }
	bool ok = fwrite(h, 1, 8, f) == 8 && fwrite(b->p, 1, b->n, f) == b->n;
	b->n = 0;
	return ok;
}
static bool write_meta(FILE *f, const META *m, BUF *b)
{
	bool ok = true;
	bn(b, m->version, 4); bn(b, (uint32_t)m->nfeat, 4);
	for (int i = 0; i < m->nfeat; i++) bn(b, (uint32_t)m->feat[i], 4);
	bput(b, m->salt, 32);
	ok &= rec(f, "MHDR", b);
	for (int i = 0; i < m->n; i++) {
		if (m->version == 0) bn(b, (uint32_t)m->type[i], 4);
		bs(b, m->elem[i]);
		ok &= rec(f, m->version == 0 ? "MREC" : "MELM", b);
	}
	return ok;
}
/* the file of section k (0-based) of n: the path itself when n is 1, else "<stem>_<k+1><ext>" */
static char *section_path(const char *path, int k, int n)
{
	char *o;
	if (n <= 1) return strdup(path);
	const char *sl = strrchr(path, '/'), *bsl = strrchr(path, '\\'), *dot = strrchr(path, '.');
	if (bsl > sl) sl = bsl;
	if (!dot || (sl && dot < sl)) dot = path + strlen(path);
	if (asprintf(&o, "%.*s_%d%s", (int)(dot - path), path, k + 1, dot) < 0) return strdup(path);
	return o;
}
/* replaces the metadata records of the clip file at path */
static bool rewrite_meta(const char *path, const META *m)
{
	char *tmp, magic[8], hd[8];
	FILE *in = fopen(path, "rb");
	if (!in) return false;
	if (fread(magic, 1, 8, in) != 8 || memcmp(magic, "TDSCLIP1", 8) || asprintf(&tmp, "%s.meta~", path) < 0) { fclose(in); return false; }
	FILE *out = fopen(tmp, "wb");
	bool ok = out && fwrite(magic, 1, 8, out) == 8;
	BUF b = { 0 };
	while (ok && fread(hd, 1, 8, in) == 8) {
		CUR c = { (uint8_t *)hd, 8 };
		uint32_t tag = (uint32_t)rdn(&c, 4), len = (uint32_t)rdn(&c, 4);
		b.n = 0;
		if (len) { if (b.cap < len) { b.cap = len; b.p = realloc(b.p, len); } ok = fread(b.p, 1, len, in) == len; b.n = len; }
		if (ok && !is_meta_tag(tag)) ok = fwrite(hd, 1, 8, out) == 8 && fwrite(b.p, 1, len, out) == len;
	}
	b.n = 0;
	if (ok) ok = write_meta(out, m, &b);
	fclose(in);
	if (out && fclose(out) != 0) ok = false;
	if (ok) ok = rename(tmp, path) == 0;
	if (!ok) unlink(tmp);
	free(tmp); free(b.p);
	return ok;
}

/* ---- privacy metadata ---- */
static void new_salt(const char *seed, char out[33])
{
	static uint64_t counter;
	struct timespec ts;
	clock_gettime(CLOCK_REALTIME, &ts);
	uint64_t a = 1469598103934665603ULL, c = __atomic_add_fetch(&counter, 1, __ATOMIC_RELAXED);
	fnv(&a, seed, strlen(seed)); fnv(&a, &ts, sizeof ts); fnv(&a, &c, sizeof c);
	uint64_t b = a; fnv(&b, &a, sizeof a);
	snprintf(out, 33, "%016llx%016llx", (unsigned long long)a, (unsigned long long)b);
}
/* header of the clip at path when the revised password opens its metadata */
static SRC *meta_header(const uint16_t *path, const uint16_t *password, int *err)
{
	char *p = u16to8(path), *pw = u16to8(password);
	SRC *src = header_of(p, err);
	if (src && !src->meta.has) { *err = E_NO_META; src_free(src); src = NULL; }
	if (src && !meta_password_ok(src, pw)) { *err = E_PASSWORD; src_free(src); src = NULL; }
	free(p); free(pw);
	return src;
}
EXPORT bool storage_hasPrivacyMetaInfo(const uint16_t *path)
{
	int err = 0;
	char *p = u16to8(path);
	SRC *src = header_of(p, &err);
	bool has = src && src->meta.has;
	src_free(src); free(p);
	return has;
}
EXPORT int storage_checkMetaDataHeaderVersion(const uint16_t *path, const uint16_t *password)
{
	int err = 0;
	SRC *src = meta_header(path, password, &err);
	int v = src ? (int)src->meta.version : -1;
	src_free(src);
	return v;
}
static bool int_list(int32_t *buf, int *count, const int32_t *v, int n)
{
	bool fits = *count >= n;
	for (int i = 0; fits && i < n; i++) buf[i] = v[i];
	*count = n;
	return fits;
}
EXPORT bool storage_checkMetaDataHeaderFeatures(const uint16_t *path, const uint16_t *password, int32_t *buf, int *count)
{
	int err = 0;
	SRC *src = meta_header(path, password, &err);
	if (!src) { *count = 0; return false; }
	bool ok = int_list(buf, count, src->meta.feat, src->meta.nfeat);
	src_free(src);
	return ok;
}
EXPORT bool storage_getPrivacyMetaInfoHeaderFeatureCaps(int32_t *buf, int *count)
{
	return int_list(buf, count, FEATURE_CAPS, (int)(sizeof FEATURE_CAPS / sizeof *FEATURE_CAPS));
}
EXPORT bool storage_checkMetaDataContainingStatus(int h, const uint16_t *path, const uint16_t *password, int *error)
{
	ENTER(false);
	SRC *src = meta_header(path, password, error);
	if (!src) FAIL(*error, false);
	src_free(src);
	free(s->mctx_path);
	s->mctx_path = u16to8(path);
	*error = 0;
	return true;
}
EXPORT bool storage_fetchSaltForPasswordRevision(int h, uint16_t *buf, uint32_t len, int *error)
{
	ENTER(false);
	int err = 0;
	SRC *hdr = s->src ? NULL : header_of(s->mctx_path, &err);
	const META *m = s->src ? &s->src->meta : hdr ? &hdr->meta : NULL;
	bool ok = m && m->has;
	if (ok) {
		for (uint32_t i = 0; i < 32 && i < len; i++) buf[i] = (uint8_t)m->salt[i];
		if (len > 32) buf[32] = 0;
	}
	src_free(hdr);
	*error = ok ? 0 : m ? E_NO_META : err ? err : E_NOT_OPENED;
	if (!ok) FAIL(*error, false);
	return true;
}
EXPORT bool storage_setPrivacyMetaDataContextOem(int h, int oem) { ENTER(false); s->meta_oem = oem; return true; }
EXPORT bool storage_setPrivacyMetaContextTargetFilePath(int h, const uint16_t *path)
{
	ENTER(false);
	char *p = u16to8(path);
	struct stat st;
	char *sl = p ? strrchr(p, '/') : NULL;
	bool ok = p && *p && (!sl || sl == p || (*sl = 0, stat(p, &st) == 0 && S_ISDIR(st.st_mode)));
	if (sl && sl != p) *sl = '/';
	if (!ok) { free(p); FAIL(E_CREATE, false); }
	free(s->mw_target);
	s->mw_target = p;
	return true;
}
static bool begin_write(INST *s, uint32_t version, uint64_t max)
{
	meta_free(&s->mw);
	s->mw.has = 1;
	s->mw.version = version;
	for (size_t i = 0; i < sizeof FEATURE_CAPS / sizeof *FEATURE_CAPS; i++) *PUSH(s->mw.feat, s->mw.nfeat) = FEATURE_CAPS[i];
	s->mw_max = max;
	s->mw_bytes = 0;
	s->mw_active = 1;
	return true;
}
EXPORT bool storage_beginWritePrivacyMetaData(int h, uint32_t unitSize) { ENTER(false); (void)unitSize; return begin_write(s, 0, 0); }
EXPORT bool storage_beginWritePrivacyMetaElements(int h, uint32_t unitSize, uint64_t maxFileSize) { ENTER(false); (void)unitSize; return begin_write(s, 3, maxFileSize); }
EXPORT bool storage_appendPrivacyMetaData(int h, const uint16_t *data, int type)
{
	ENTER(false);
	if (!s->mw_active || !data) FAIL(E_ARG, false);
	char *e = u16to8(data);
	s->mw_bytes += strlen(e) + 8;
	if (s->mw_max && s->mw_bytes > s->mw_max) { free(e); FAIL(E_META_SIZE, false); }
	int n = s->mw.n;
	*PUSH(s->mw.elem, s->mw.n) = e;
	s->mw.n = n;
	*PUSH(s->mw.type, s->mw.n) = type;
	return true;
}
/* Commits what was written: it goes into the next clip copy to the target path, and at once into
 * the target's clip files that exist already (the path and its sections). The target is the one
 * set, else the opened clip. */
EXPORT bool storage_endWritePrivacyMetaData(int h, int *error)
{
	ENTER(false);
	*error = 0;
	if (!s->mw_active) { *error = E_ARG; FAIL(E_ARG, false); }
	const char *target = s->mw_target ? s->mw_target : s->path;
	if (!target) { *error = E_NO_TARGET; FAIL(E_NO_TARGET, false); }
	new_salt(target, s->mw.salt);
	pthread_mutex_lock(&s->mu);
	meta_free(&s->pend);
	s->pend = s->mw;
	memset(&s->mw, 0, sizeof s->mw);
	s->mw_active = 0;
	char *old = s->pend_path;
	s->pend_path = strdup(target);
	free(old);
	bool ok = true;
	struct stat st;
	for (int k = -1; ok; k++) {
		char *p = k < 0 ? strdup(target) : section_path(target, k, 2);
		bool there = stat(p, &st) == 0;
		if (there && !(s->c_writing && !strcmp(s->c_writing, p))) ok = rewrite_meta(p, &s->pend);
		free(p);
		if (!there && k >= 0) break;
	}
	pthread_mutex_unlock(&s->mu);
	if (!ok) { *error = E_WRITE; FAIL(E_WRITE, false); }
	return true;
}
EXPORT bool storage_cancelWritingPrivacyMetaElements(int h, int *error)
{
	ENTER(false);
	meta_free(&s->mw);
	s->mw_active = 0;
	*error = 0;
	return true;
}
/* reading: the metadata of the opened clip file, read again from the file */
EXPORT bool storage_beginReadPrivacyMetaData(int h, uint32_t *unitSize, int *error)
{
	ENTER(false);
	*error = 0;
	if (!s->src) { *error = E_NOT_OPENED; FAIL(E_NOT_OPENED, false); }
	int err = 0;
	SRC *hdr = header_of(s->path ? s->path : s->src->files[0], &err);
	if (hdr && !hdr->meta.has) { err = E_NO_META; src_free(hdr); hdr = NULL; }
	if (!hdr) { *error = err; FAIL(err, false); }
	if (s->rd_active) meta_free(&s->rd);
	s->rd = hdr->meta;
	memset(&hdr->meta, 0, sizeof hdr->meta);
	src_free(hdr);
	s->rd_active = 1;
	s->rd_pos = 0;
	*unitSize = (uint32_t)s->rd.n;
	return true;
}
EXPORT bool storage_readPrivacyMetaData(int h, int num, uint16_t *buf, uint32_t *len)
{
	ENTER(false);
	if (!s->rd_active) FAIL(E_NOT_OPENED, false);
	if (num < 0 || num >= s->rd.n) FAIL(E_END, false);
	uint32_t need = u8to16(s->rd.elem[num], NULL, 0) + 1;
	if (*len < need) { *len = need; FAIL(E_BUFFER, false); }
	u8to16(s->rd.elem[num], buf, *len);
	*len = need;
	return true;
}
EXPORT uint64_t storage_getPrivacyMetaElementLength(int h)
{
	ENTER(0);
	if (!s->rd_active) FAIL(E_NOT_OPENED, 0);
	if (s->rd_pos >= s->rd.n) FAIL(E_END, 0);
	return u8to16(s->rd.elem[s->rd_pos], NULL, 0);
}
EXPORT bool storage_readPrivacyMetaElement(int h, uint16_t *buf, uint32_t len)
{
	ENTER(false);
	if (!s->rd_active) FAIL(E_NOT_OPENED, false);
	if (s->rd_pos >= s->rd.n) FAIL(E_END, false);
	uint32_t need = u8to16(s->rd.elem[s->rd_pos], NULL, 0) + 1;
	if (len < need) FAIL(E_BUFFER, false);
	u8to16(s->rd.elem[s->rd_pos++], buf, len);
	return true;
}
EXPORT bool storage_endReadPrivacyMetaData(int h)
{
	ENTER(false);
	if (!s->rd_active) FAIL(E_NOT_OPENED, false);
	meta_free(&s->rd);
	s->rd_active = 0;
	return true;
}

/* ---- frames ---- */
static void make_frame(const SRC *src, const FRM *f, uint8_t *data, int display, FRAME *fr)
{
	char def[16];
	memset(fr, 0, sizeof *fr);
	fr->spot = frm_spot(f);
	fr->data = data;
	fr->length = data ? f->size : 0;
	fr->display = display;
	fr->width = f->w; fr->height = f->h;
	fr->hostCamera = f->cam;
	fr->frameType = f->key ? 0 : 1;	/* FRAME_TYPE: 0 I (key), 1 P */
	u8to16(title_of(src, f->cam, def), fr->title, 64);
	fr->fishEye = src->fe[f->cam];
}
/* a FRM payload: its 28-byte header then the pixels */
static void frm_payload(const SRC *src, const FRM *f, BUF *b)
{
	bn(b, f->time, 8); bn(b, f->seg, 4); bn(b, f->tick, 4); bn(b, f->cam, 1); bn(b, f->key, 1);
	bn(b, f->w, 2); bn(b, f->h, 2); bn(b, 0, 2); bn(b, f->size, 4);
	uint8_t *d = frm_data(src, f);
	bput(b, d, f->size);
	free(d);
}
/* one player frame: FRAME on 17, or the serialized frame on 57 */
static void deliver(INST *s, const SRC *src, int i, int display)
{
	const FRM *f = &src->fr[i];
	if (s->serialized) {
		BUF b = { 0 };
		frm_payload(src, f, &b);
		PARAM_BINARY_FRAME p = { b.p, (int32_t)b.n, display };
		fire(s, 57, 0, &p);
		free(b.p);
		return;
	}
	FRAME fr;
	uint8_t *d = frm_data(src, f);
	make_frame(src, f, d, display, &fr);
	fire(s, 17, 0, &fr);
	free(d);
}

EXPORT bool storage_loadFrames(int h, const uint8_t *cams, int len, SCOPE *scope, bool includeData, bool spotsOnly)
{
	ENTER(false);
	pthread_mutex_lock(&s->mu);
	SRC *src = src_retain(s->src);
	s->fl_running = 1; s->fl_stop = 0; s->fl_paused = 0; s->fl_include = includeData;
	s->fl_thread = pthread_self();
	pthread_mutex_unlock(&s->mu);
	if (!src) { s->fl_running = 0; FAIL(E_NOT_OPENED, false); }
	fire(s, spotsOnly ? 51 : 54, 0, NULL);
	for (int i = 0; i < src->nfr; i++) {
		const FRM *f = &src->fr[i];
		SPOT sp = frm_spot(f);
		if (!cams || f->cam >= len || !cams[f->cam] || !in_scope(&sp, scope)) continue;
		pthread_mutex_lock(&s->mu);
		while (s->fl_paused && !s->fl_stop) pthread_cond_wait(&s->cv, &s->mu);
		pthread_mutex_unlock(&s->mu);
		if (s->fl_stop) break;
		if (spotsOnly) { fire(s, 52, 0, &sp); continue; }
		FRAME fr;
		uint8_t *d = s->fl_include ? frm_data(src, f) : NULL;
		make_frame(src, f, d, 1, &fr);
		fire(s, 55, 0, &fr);
		free(d);
	}
	fire(s, spotsOnly ? 53 : 56, 0, NULL);
	src_release(src);
	pthread_mutex_lock(&s->mu);
	bool stopped = s->fl_stop;
	s->fl_running = 0;
	pthread_cond_broadcast(&s->cv);
	pthread_mutex_unlock(&s->mu);
	if (stopped) FAIL(E_CANCELED, false);
	s->err = E_NONE;
	return true;
}
EXPORT bool storage_pauseLoadingFrames(int h)
{
	ENTER(false);
	pthread_mutex_lock(&s->mu);
	bool running = s->fl_running;
	if (running) s->fl_paused = 1;
	pthread_mutex_unlock(&s->mu);
	if (!running) FAIL(E_ARG, false);
	return true;
}
EXPORT bool storage_resumeLoadingFrames(int h)
{
	ENTER(false);
	pthread_mutex_lock(&s->mu);
	s->fl_paused = 0;
	pthread_cond_broadcast(&s->cv);
	pthread_mutex_unlock(&s->mu);
	return true;
}
EXPORT bool storage_frameLoadingPaused(int h) { ENTER(false); return s->fl_running && s->fl_paused; }
EXPORT bool storage_setFrameLoaderIncludeData(int h, bool include) { ENTER(false); s->fl_include = include; return true; }
/* stops a running load (wait: until it has ended); false when nothing is opened */
EXPORT bool storage_stopLoadingFrames(int h, bool wait)
{
	ENTER(false);
	if (!s->src) FAIL(E_NOT_OPENED, false);
	pthread_mutex_lock(&s->mu);
	if (s->fl_running) { s->fl_stop = 1; s->fl_paused = 0; pthread_cond_broadcast(&s->cv); }
	while (wait && s->fl_running && !pthread_equal(s->fl_thread, pthread_self())) pthread_cond_wait(&s->cv, &s->mu);
	pthread_mutex_unlock(&s->mu);
	return true;
}

/* ---- player ---- */
static bool sel_ok(const INST *s, const SRC *src, int i)
{
	const FRM *f = &src->fr[i];
	SPOT sp = frm_spot(f);
	return s->sel[f->cam] && (!s->has_pscope || in_scope(&sp, &s->pscope));
}
/* same segment and time (ticks aside) */
static int tcmp(const FRM *a, const FRM *b)
{
	if (a->seg != b->seg) return a->seg < b->seg ? -1 : 1;
	return a->time < b->time ? -1 : a->time > b->time;
}
static int last_at_or_before(const INST *s, const SRC *src, const SPOT *t, int cam)
{
	int k = -1;
	for (int i = 0; i < src->nfr; i++) {
		SPOT sp = frm_spot(&src->fr[i]);
		if (sel_ok(s, src, i) && (cam < 0 || src->fr[i].cam == cam) && sp_cmp(&sp, t) <= 0) k = i;
	}
	return k;
}
static void move_position(INST *s, const SPOT *spot)
{
	pthread_mutex_lock(&s->mu);
	if (s->src) s->p_cur = last_at_or_before(s, s->src, spot, -1);
	pthread_mutex_unlock(&s->mu);
}
/* each selected camera shows its frame at (or else first after) t, decoded from its key frame */
static void move_to(INST *s, const SRC *src, const SPOT *t)
{
	int maxk = -1;
	for (int c = 0; c < NCAM; c++) {
		if (!s->sel[c]) continue;
		int k = last_at_or_before(s, src, t, c);
		for (int i = 0; k < 0 && i < src->nfr; i++) if (src->fr[i].cam == c && sel_ok(s, src, i)) k = i;
		if (k < 0) continue;
		int g = -1;
		for (int i = 0; i <= k; i++)
			if (src->fr[i].cam == c && sel_ok(s, src, i) && (g < 0 || src->fr[i].key)) g = i;
		for (int i = g; i <= k; i++) if (src->fr[i].cam == c && sel_ok(s, src, i)) deliver(s, src, i, i == k);
		if (k > maxk) maxk = k;
	}
	if (maxk < 0) fire(s, 18, 0, NULL);
	else s->p_cur = maxk;
}
static void step_forward(INST *s, const SRC *src, bool key_only)
{
	int cur = s->p_cur, j = -1;
	for (int i = cur + 1; i < src->nfr && j < 0; i++)
		if (sel_ok(s, src, i) && (cur < 0 || tcmp(&src->fr[i], &src->fr[cur]) > 0) && (!key_only || src->fr[i].key)) j = i;
	if (j < 0) { fire(s, 19, 0, NULL); return; }
	for (int i = j; i < src->nfr && !tcmp(&src->fr[i], &src->fr[j]); i++)
		if (sel_ok(s, src, i)) { deliver(s, src, i, 1); s->p_cur = i; }
}
static void step_back(INST *s, const SRC *src, bool key_only)
{
	int cur = s->p_cur, j = -1;
	for (int i = cur - 1; cur >= 0 && i >= 0 && j < 0; i--)
		if (sel_ok(s, src, i) && tcmp(&src->fr[i], &src->fr[cur]) < 0 && (!key_only || src->fr[i].key)) j = i;
	if (j < 0) { fire(s, 19, 0, NULL); return; }
	SPOT t = frm_spot(&src->fr[j]);
	move_to(s, src, &t);
}
static void end_play(INST *s)
{
	s->p_playing = 0;
	fire(s, 20, 0, (void *)0);
	fire(s, 45, C_PLAY, NULL);
}
static int base_cmd(int c)
{
	switch (c) {
	case C_NEXT_FRM: return C_NEXT;
	case C_PREV_FRM: return C_PREV;
	case C_FIRST_FRM: return C_FIRST;
	case C_LAST_FRM: return C_LAST;
	}
	return c;
}
static void run_cmd(INST *s, SRC *src, const PCMD *c)
{
	if (s->p_playing && c->cmd != C_PLAY) end_play(s);
	if (c->cmd == C_PLAY) {
		if (!s->p_playing) { fire(s, 44, C_PLAY, NULL); s->p_playing = 1; fire(s, 20, 0, (void *)1); }
		return;
	}
	int rc = base_cmd(c->cmd), first = -1, last = -1;
	fire(s, 44, (uintptr_t)rc, NULL);
	for (int i = 0; i < src->nfr; i++) if (sel_ok(s, src, i)) { if (first < 0) first = i; last = i; }
	switch (c->cmd) {
	case C_PAUSE:
		if (c->spot.time != T_INVALID) s->p_cur = last_at_or_before(s, src, &c->spot, -1);
		break;
	case C_FIRST: case C_FIRST_FRM: case C_LAST: case C_LAST_FRM:
		if (first < 0) fire(s, 18, 0, NULL);
		else { SPOT t = frm_spot(&src->fr[rc == C_FIRST ? first : last]); move_to(s, src, &t); }
		break;
	case C_NEXT: case C_NEXT_FRM: step_forward(s, src, c->cmd == C_NEXT); break;
	case C_PREV: case C_PREV_FRM: step_back(s, src, c->cmd == C_PREV); break;
	case C_MOVE_TO: move_to(s, src, &c->spot); break;
	case C_ROLLBACK: {
		ROLLBACK_INFO rb = { { ID_INVALID, T_INVALID, ID_INVALID }, -1 };
		fire(s, 47, 0, &rb);
		if (rb.spot.time != T_INVALID) move_to(s, src, &rb.spot);
		break;
	}
	}
	fire(s, 45, (uintptr_t)rc, NULL);
}
static void play_step(INST *s, SRC *src)
{
	int cur = s->p_cur, j = -1;
	for (int i = cur + 1; i < src->nfr && j < 0; i++) if (sel_ok(s, src, i)) j = i;
	if (j < 0) { fire(s, 19, 0, NULL); end_play(s); return; }
	if (cur >= 0) {
		int64_t dt = t_ms(src->fr[j].time) - t_ms(src->fr[cur].time);
		if (dt > MAX_PACE_MS) dt = MAX_PACE_MS;
		if (dt > 0) usleep((useconds_t)dt * 1000);
	}
	deliver(s, src, j, 1);
	s->p_cur = j;
}
typedef struct { INST *s; int gen; } WARG;
static int g_gen;
static void *player_main(void *arg)
{
	WARG a = *(WARG *)arg;
	INST *s = a.s;
	free(arg);
	pthread_mutex_lock(&s->mu);
	while (!s->p_quit && s->p_started == a.gen) {
		SRC *src = src_retain(s->src);
		if (!s->pq_n && !s->p_playing) { src_release(src); pthread_cond_wait(&s->cv, &s->mu); continue; }
		PCMD c = s->pq[0];
		bool cmd = s->pq_n > 0;
		if (cmd) memmove(s->pq, s->pq + 1, (size_t)--s->pq_n * sizeof c);
		pthread_mutex_unlock(&s->mu);
		if (src && cmd) run_cmd(s, src, &c);
		else if (src) play_step(s, src);
		else s->p_playing = 0;
		src_release(src);
		pthread_mutex_lock(&s->mu);
	}
	pthread_mutex_unlock(&s->mu);
	return NULL;
}
static bool enqueue(INST *s, int cmd, const SPOT *spot, bool forward, bool discard)
{
	pthread_mutex_lock(&s->mu);
	for (int i = 0; discard && i < s->pq_n;) {
		if (s->pq[i].cmd == cmd) memmove(&s->pq[i], &s->pq[i + 1], (size_t)(--s->pq_n - i) * sizeof *s->pq);
		else i++;
	}
	if (s->pq_n < (int)(sizeof s->pq / sizeof *s->pq)) {
		PCMD *c = &s->pq[s->pq_n++];
		c->cmd = cmd; c->forward = forward;
		c->spot = spot ? *spot : (SPOT){ ID_INVALID, T_INVALID, ID_INVALID };
	}
	if (!s->p_started) {
		WARG *a = malloc(sizeof *a);
		a->s = s; a->gen = s->p_started = __atomic_add_fetch(&g_gen, 1, __ATOMIC_RELAXED);
		s->p_quit = 0;
		pthread_create(&s->pth, NULL, player_main, a);
	}
	pthread_cond_broadcast(&s->cv);
	pthread_mutex_unlock(&s->mu);
	return true;
}
EXPORT bool storage_playback(int h, int cmd, SPOT *spot)
{
	ENTER(false);
	if (!s->src) FAIL(E_NOT_OPENED, false);
	if (cmd < C_PLAY || cmd > C_ROLLBACK) FAIL(E_ARG, false);
	return enqueue(s, cmd, cmd == C_MOVE_TO ? spot : NULL, true, false);
}
EXPORT void storage_stop(int h, ROLLBACK_INFO *rbi)
{
	ENTER();
	if (!s->src) { s->err = E_NOT_OPENED; return; }
	enqueue(s, C_PAUSE, rbi ? &rbi->spot : NULL, true, false);
}
EXPORT bool storage_moveToSpot(int h, SPOT *spot, int precision, bool forward, bool loadAdjacentFrame, uint32_t range, bool discardDuplicated)
{
	ENTER(false);
	(void)precision; (void)loadAdjacentFrame; (void)range;
	if (!s->src) FAIL(E_NOT_OPENED, false);
	return enqueue(s, C_MOVE_TO, spot, forward, discardDuplicated);
}
/* true when the player was still playing: it stops, and its PLAY ends after */
EXPORT bool storage_notifyEndOfPlay(int h)
{
	ENTER(false);
	pthread_mutex_lock(&s->mu);
	bool playing = s->p_playing;
	pthread_mutex_unlock(&s->mu);
	if (playing) enqueue(s, C_PAUSE, NULL, true, false);
	return playing;
}
EXPORT bool storage_getPlayScope(int h, SCOPE *scope)
{
	ENTER(false);
	SRC *src = src_of(s);
	if (!src) FAIL(E_NOT_OPENED, false);
	if (s->has_pscope) { *scope = s->pscope; return true; }
	if (!src->nfr) return false;
	scope->b = frm_spot(&src->fr[0]);
	scope->e = frm_spot(&src->fr[src->nfr - 1]);
	return true;
}
EXPORT void storage_setPlayScope(int h, SCOPE *scope)
{
	ENTER();
	pthread_mutex_lock(&s->mu);
	s->pscope = *scope;
	s->has_pscope = 1;
	pthread_mutex_unlock(&s->mu);
}
EXPORT void storage_setPlayOption(int h, int option, int on)
{
	ENTER();
	if (option < 0 || option > 30) { s->err = E_ARG; return; }
	if (on) s->play_opts |= 1 << option; else s->play_opts &= ~(1 << option);
}
EXPORT bool storage_setPlayerLoadSerializedFrame(int h, bool enable) { ENTER(false); s->serialized = enable; return true; }

/* ---- data scopes, spots, recorded dates, hours and times ---- */
static bool cam_in(const uint8_t *cams, int len, int c) { return !cams || (c < len && cams[c]); }
/* runs of frames of the cameras in [b, e]: a run breaks at a new segment or a gap over GAP_MS */
static int runs(const SRC *src, const uint8_t *cams, int len, const SCOPE *sc, SCOPE **out)
{
	int n = 0, last = -1;
	*out = NULL;
	for (int i = 0; i < src->nfr; i++) {
		const FRM *f = &src->fr[i];
		SPOT sp = frm_spot(f);
		if (!cam_in(cams, len, f->cam) || !in_scope(&sp, sc)) continue;
		if (last < 0 || f->seg != src->fr[last].seg || t_ms(f->time) - t_ms(src->fr[last].time) > GAP_MS) {
			SCOPE *r = PUSH(*out, n);
			r->b = sp;
		}
		(*out)[n - 1].e = sp;
		last = i;
	}
	return n;
}
static SCOPE time_scope(uint64_t b, uint64_t e)
{
	SCOPE sc = { { ID_INVALID, b, ID_INVALID }, { ID_INVALID, e, ID_INVALID } };
	return sc;
}
static bool scope_list(INST *s, const uint8_t *cams, int len, uint64_t b, uint64_t e)
{
	SRC *src = src_of(s);
	if (!src) FAIL(E_NOT_OPENED, false);
	SCOPE sc = time_scope(b, e), *r;
	LIST l = { (uint32_t)runs(src, cams, len, &sc, &r), NULL };
	l.items = r;
	fire(s, 58, 0, NULL);
	fire(s, 9, 0, &l);
	fire(s, 59, 0, NULL);
	free(r);
	return true;
}
EXPORT bool storage_loadScopeList(int h, uint64_t b, uint64_t e) { ENTER(false); return scope_list(s, NULL, 0, b, e); }
EXPORT bool storage_loadScopeListEx(int h, PARAM_CHANNEL_SET *chs, uint64_t b, uint64_t e)
{
	ENTER(false);
	uint8_t cams[NCAM] = { 0 };
	for (int i = 0; chs && i < chs->count; i++) if (chs->channels[i] >= 0 && chs->channels[i] < NCAM) cams[chs->channels[i]] = 1;
	return scope_list(s, cams, NCAM, b, e);
}
/* loading is done when the call returns: nothing is left to cancel */
EXPORT bool storage_cancelScopeListLoading(int h, bool wait) { ENTER(false); (void)wait; if (!s->src) FAIL(E_NOT_OPENED, false); return true; }
EXPORT bool storage_isScopeListLoadingStopped(int h, int *error) { ENTER(false); *error = 0; return true; }
/* one scope per segment, from its first to its last frame */
EXPORT bool storage_loadClipDataScope(int h)
{
	ENTER(false);
	SRC *src = src_of(s);
	if (!src) FAIL(E_NOT_OPENED, false);
	for (int i = 0; i < src->nfr;) {
		int j = i;
		while (j + 1 < src->nfr && src->fr[j + 1].seg == src->fr[i].seg) j++;
		SCOPE sc = { frm_spot(&src->fr[i]), frm_spot(&src->fr[j]) };
		fire(s, 7, 0, &sc);
		i = j + 1;
	}
	fire(s, 8, 0, NULL);
	return true;
}
/* the first spot of each segment within the second of time */
EXPORT bool storage_loadSpotList(int h, uint64_t time)
{
	ENTER(false);
	SRC *src = src_of(s);
	if (!src) FAIL(E_NOT_OPENED, false);
	SPOT *sp = NULL;
	int n = 0;
	uint64_t sec = t_cut(time, 0);
	for (int i = 0; i < src->nfr; i++)
		if (t_cut(src->fr[i].time, 0) == sec && (!n || sp[n - 1].seg != src->fr[i].seg) && src->fr[i].time >= time)
			*PUSH(sp, n) = frm_spot(&src->fr[i]);
	LIST l = { (uint32_t)n, sp };
	fire(s, 10, 0, &l);
	free(sp);
	return true;
}
EXPORT bool storage_loadRecDates(int h)
{
	ENTER(false);
	SRC *src = src_of(s);
	if (!src) FAIL(E_NOT_OPENED, false);
	uint64_t *d = NULL;
	int n = 0;
	for (int i = 0; i < src->nfr; i++) *PUSH(d, n) = t_cut(src->fr[i].time, 3);
	qsort(d, (size_t)n, sizeof *d, u64_cmp);
	int m = 0;
	for (int i = 0; i < n; i++) if (!m || d[m - 1] != d[i]) d[m++] = d[i];
	LIST l = { (uint32_t)m, d };
	fire(s, 4, 0, &l);
	free(d);
	return true;
}
/* per segment, the hours with frames within the scope */
EXPORT bool storage_loadRecHours(int h, SCOPE *scope)
{
	ENTER(false);
	SRC *src = src_of(s);
	if (!src) FAIL(E_NOT_OPENED, false);
	TIMEHOUR *th = NULL;
	int n = 0;
	for (int i = 0; i < src->nfr; i++) {
		SPOT sp = frm_spot(&src->fr[i]);
		if (!in_scope(&sp, scope)) continue;
		int k = 0;
		while (k < n && th[k].seg != sp.seg) k++;
		if (k == n) PUSH(th, n)->seg = sp.seg;
		th[k].hours[(sp.time >> 22) & 0x1F] = 1;
	}
	LIST l = { (uint32_t)n, th };
	fire(s, 5, 0, &l);
	free(th);
	return true;
}
/* the recorded times at a resolution (0 second ... 3 day) within the scope; direction 1: latest first */
EXPORT bool storage_loadRecTimes(int h, int resolution, int direction, SCOPE *scope)
{
	ENTER(false);
	SRC *src = src_of(s);
	if (!src) FAIL(E_NOT_OPENED, false);
	if (resolution < 0 || resolution > 3) FAIL(E_ARG, false);
	RECTIME *rt = NULL;
	int n = 0;
	for (int i = 0; i < src->nfr; i++) {
		SPOT sp = frm_spot(&src->fr[i]);
		if (!in_scope(&sp, scope)) continue;
		uint64_t t = t_cut(sp.time, resolution);
		if (!n || rt[n - 1].spot.time != t || rt[n - 1].spot.seg != sp.seg) {
			RECTIME *r = PUSH(rt, n);
			r->spot = (SPOT){ sp.seg, t, ID_INVALID };
			r->resolution = resolution;
		}
		if (src->fr[i].cam < 32) rt[n - 1].types[src->fr[i].cam] |= 1;
	}
	for (int i = 0; direction == 1 && i < n / 2; i++) { RECTIME t = rt[i]; rt[i] = rt[n - 1 - i]; rt[n - 1 - i] = t; }
	PLIST l = { (uint32_t)n, rt };
	fire(s, 6, 0, &l);
	free(rt);
	return true;
}

/* ---- recorder: devices are its clip files ---- */
static bool device_info(const SRC *src, int index, RECORDED_DEVICE_INFO *d)
{
	memset(d, 0, sizeof *d);
	d->index = index;
	d->begin = d->end = (int64_t)T_INVALID;
	for (int i = 0; i < src->nfr; i++)
		if (src->fr[i].file == index) {
			if (!d->usage) d->begin = (int64_t)src->fr[i].time;
			d->end = (int64_t)src->fr[i].time;
			d->usage++;	/* frames recorded */
		}
	const char *name = src->fsite[index] ? src->fsite[index] : strrchr(src->files[index], '/') + 1;
	snprintf(d->productName, sizeof d->productName, "%s", name);
	return d->usage > 0;
}
EXPORT bool storage_loadDeviceList(int h)
{
	ENTER(false);
	if (!s->connected) FAIL(E_NOT_OPENED, false);
	RECORDED_DEVICE_INFO *d = calloc((size_t)s->src->nfiles, sizeof *d);
	for (int i = 0; i < s->src->nfiles; i++) device_info(s->src, i, &d[i]);
	PLIST l = { (uint32_t)s->src->nfiles, d };
	fire(s, 26, 0, &l);
	free(d);
	return true;
}
EXPORT bool storage_getRecordedDeviceInfo(int h, int index)
{
	ENTER(false);
	if (!s->connected) FAIL(E_NOT_OPENED, false);
	if (index < 0 || index >= s->src->nfiles) FAIL(E_ARG, false);
	RECORDED_DEVICE_INFO d;
	device_info(s->src, index, &d);
	fire(s, 27, 0, &d);
	return true;
}
EXPORT bool storage_isRecordedDevice(int h, int index)
{
	ENTER(false);
	if (!s->connected) FAIL(E_NOT_OPENED, false);
	RECORDED_DEVICE_INFO d;
	return index >= 0 && index < s->src->nfiles && device_info(s->src, index, &d);
}

/* ---- event, text-in and GPS queries: a page of PAGE matches, one callback each, then the list ---- */
enum { Q_EVT, Q_EVT_EX, Q_TXT, Q_TXT_EX, Q_GPS };
static int page_start(INST *s, int q, bool next) { if (!next) s->q_pos[q] = 0; return s->q_pos[q]; }
static bool query_events(INST *s, uint64_t b, uint64_t e, const uint8_t *keys, int chlen, bool next, int q)
{
	SRC *src = src_of(s);
	if (!src) FAIL(E_NOT_OPENED, false);
	PARAMS_LOGINFO *l = NULL;
	int n = 0, i = page_start(s, q, next);
	free(s->q_ev); s->q_ev = NULL; s->q_nev = 0;
	for (; i < src->nev && n < PAGE; i++) {
		const EVT *ev = &src->ev[i];
		if (!t_in(ev->time, b, e) || ev->type >= 10 || ev->cam >= chlen || !keys[ev->type * chlen + ev->cam]) continue;
		PARAMS_LOGINFO *p = PUSH(l, n);
		p->type = ev->type; p->id = ev->id;
		p->recordCameras = ev->cam < 32 ? 1U << ev->cam : 0;
		p->spot = (SPOT){ 0, ev->time, ID_INVALID };
		snprintf(p->label, sizeof p->label, "%s", ev->label);
		*PUSH(s->q_ev, s->q_nev) = *ev;
	}
	s->q_pos[q] = i;
	for (int k = 0; k < n; k++) fire(s, q == Q_EVT ? 12 : 41, 0, &l[k]);
	PLIST list = { (uint32_t)n, l };
	fire(s, q == Q_EVT ? 11 : 40, 0, &list);
	free(l);
	return true;
}
EXPORT bool storage_queryEvent(int h, EVENT_QUERY_CONDITION *c, bool next)
{
	ENTER(false);
	return query_events(s, c->begin, c->end, &c->keys[0][0], 64, next, Q_EVT);
}
EXPORT bool storage_queryEventEx(int h, EVENT_QUERY_CONDITION_EX *c, bool next)
{
	ENTER(false);
	if (!c->types || c->channelLength <= 0) FAIL(E_ARG, false);
	return query_events(s, c->begin, c->end, c->types, c->channelLength, next, Q_EVT_EX);
}
/* the image of a found event: its camera's frame at the event time, through the player callback */
EXPORT bool storage_loadEventImage(int h, int index)
{
	ENTER(false);
	SRC *src = src_of(s);
	if (!src) FAIL(E_NOT_OPENED, false);
	if (index < 0 || index >= s->q_nev) FAIL(E_ARG, false);
	int k = -1;
	for (int i = 0; i < src->nfr; i++) if (src->fr[i].cam == s->q_ev[index].cam && src->fr[i].time <= s->q_ev[index].time) k = i;
	if (k < 0) { fire(s, 18, 0, NULL); return true; }
	deliver(s, src, k, 1);
	return true;
}
static bool query_textin(INST *s, uint64_t b, uint64_t e, const uint8_t *chs, const uint8_t *recs, bool next, int q)
{
	SRC *src = src_of(s);
	if (!src) FAIL(E_NOT_OPENED, false);
	uint32_t want = 0;
	for (int c = 0; recs && c < 32; c++) if (recs[c]) want |= 1U << c;
	PARAMS_TEXTIN *l = NULL;
	int n = 0, i = page_start(s, q, next);
	for (; i < src->ntx && n < PAGE; i++) {
		const TXT *t = &src->tx[i];
		if (!t_in(t->time, b, e) || t->ch >= 64 || !chs[t->ch] || (want && !(t->rec & want))) continue;
		PARAMS_TEXTIN *p = PUSH(l, n);
		p->type = 0; p->recordCameras = t->rec;
		p->dataSize = (uint32_t)strlen(t->text); p->data = t->text;
		p->spot = (SPOT){ 0, t->time, ID_INVALID };
	}
	s->q_pos[q] = i;
	for (int k = 0; k < n; k++) fire(s, q == Q_TXT ? 14 : 43, 0, &l[k]);
	PLIST list = { (uint32_t)n, l };
	fire(s, q == Q_TXT ? 13 : 42, 0, &list);
	free(l);
	return true;
}
EXPORT bool storage_queryTextIn(int h, TEXTIN_QUERY_CONDITION *c, bool next) { ENTER(false); return query_textin(s, c->begin, c->end, c->channels, NULL, next, Q_TXT); }
EXPORT bool storage_queryTextInEx(int h, TEXTIN_QUERY_CONDITION_EX *c, bool next) { ENTER(false); return query_textin(s, c->begin, c->end, c->channels, c->recordCameras, next, Q_TXT_EX); }
EXPORT bool storage_queryGPSData(int h, GPSDATA_QUERY_CONDITION *c, bool next)
{
	ENTER(false);
	SRC *src = src_of(s);
	if (!src) FAIL(E_NOT_OPENED, false);
	PARAMS_GPSDATA *l = NULL;
	int n = 0, i = page_start(s, Q_GPS, next);
	for (; i < src->ngp && n < PAGE; i++) {
		const GPSR *g = &src->gp[i];
		if (!t_in(g->time, c->begin, c->end)) continue;
		PARAMS_GPSDATA *p = PUSH(l, n);
		p->dataSize = (uint32_t)strlen(g->text); p->data = g->text;
		p->spot = (SPOT){ 0, g->time, ID_INVALID };
	}
	s->q_pos[Q_GPS] = i;
	for (int k = 0; k < n; k++) fire(s, 16, 0, &l[k]);
	PLIST list = { (uint32_t)n, l };
	fire(s, 15, 0, &list);
	free(l);
	return true;
}

/* ---- clip copy ---- */
/* the frames of the cameras within the scope, cut into sections of at most split KiB (0: one); a
 * section starts at a key frame (all frames of its time): one GoP larger than split stays whole */
static uint64_t frm_bytes(const SRC *src, int i) { return 8 + FRM_HEAD + src->fr[i].size; }
static int plan(const SRC *src, const uint8_t *cams, const SCOPE *sc, uint32_t split, int **idx, int *nidx, SECT **sec)
{
	int n = 0, tstart = 0, gop = 0;
	uint64_t acc = 0, limit = (uint64_t)split * 1024;
	*idx = NULL; *nidx = 0; *sec = NULL;
	for (int i = 0; i < src->nfr; i++) {
		const FRM *f = &src->fr[i];
		SPOT sp = frm_spot(f);
		if (!cams[f->cam] || !in_scope(&sp, sc)) continue;
		uint64_t sz = frm_bytes(src, i);
		int k = *nidx;
		if (!k || tcmp(f, &src->fr[(*idx)[k - 1]])) tstart = k;
		if (f->key) gop = tstart;
		if (!n || (limit && acc + sz > limit && gop > (*sec)[n - 1].first)) {
			/* the frames from the latest GoP start on move to the new section */
			int from = n ? gop : k;
			uint64_t moved = 0;
			for (int j = from; j < k; j++) moved += frm_bytes(src, (*idx)[j]);
			if (n) {
				SECT *o = &(*sec)[n - 1];
				o->last = gop - 1;
				o->scope.e = frm_spot(&src->fr[(*idx)[gop - 1]]);
				o->size -= moved;
			}
			SECT *x = PUSH(*sec, n);
			x->first = from;
			x->scope.b = from < k ? frm_spot(&src->fr[(*idx)[from]]) : sp;
			x->size = acc = moved;
		}
		*PUSH(*idx, *nidx) = i;
		acc += sz;
		SECT *x = &(*sec)[n - 1];
		x->last = k;
		x->scope.e = sp;
		x->size += sz;
	}
	return n;
}
static bool ud_has(KV *a, int n, const char *key) { return find_kv(a, n, key) != NULL; }
/* the records of a copy section before its frames */
static bool write_header(FILE *f, INST *s, const SRC *src, const uint8_t *cams, const SECT *x)
{
	BUF b = { 0 };
	bool ok = fwrite("TDSCLIP1", 1, 8, f) == 8;
	if (src->has_site) { bs(&b, src->site); ok &= rec(f, "SITE", &b); }
	if (s->c_password && *s->c_password) { bs(&b, s->c_password); ok &= rec(f, "PASS", &b); }
	for (int c = 0; c < NCAM; c++) {
		if (!cams[c] || !src->cam[c]) continue;
		bn(&b, (uint32_t)c, 4); bs(&b, src->title[c]); ok &= rec(f, "CAM ", &b);
		const FISHEYE *e = &src->fe[c];
		if (e->has) { bn(&b, (uint32_t)c, 4); bn(&b, e->mount, 4); bn(&b, e->cx, 4); bn(&b, e->cy, 4); bn(&b, e->rx, 4); bn(&b, e->ry, 4); ok &= rec(f, "FEYE", &b); }
	}
	for (int i = 0; i < src->nzone; i++) {
		const ZONE *z = &src->zone[i];
		if (z->cam < 0 || z->cam >= NCAM || !cams[z->cam]) continue;
		bn(&b, (uint32_t)z->cam, 4); bn(&b, z->n, 4);
		for (uint32_t k = 0; k < z->n; k++) { float v[4] = { z->r[k].l, z->r[k].t, z->r[k].r, z->r[k].b }; bput(&b, v, sizeof v); }
		ok &= rec(f, "ZONE", &b);
	}
	for (int k = 0; k < 2; k++) {
		const WMARK *w = &src->wm[k];
		if (!w->has) continue;
		bn(&b, (uint32_t)k, 4); bn(&b, (uint32_t)w->pos, 4); bn(&b, w->color, 4); bn(&b, w->outline, 4); bs(&b, w->text);
		ok &= rec(f, "WMRK", &b);
	}
	for (int pass = 0; pass < 2; pass++) {
		KV *a = pass ? s->add_ud : src->ud;
		int n = pass ? s->nadd_ud : src->nud;
		for (int i = 0; i < n; i++) {
			if (!pass && ud_has(s->add_ud, s->nadd_ud, a[i].key)) continue;
			bn(&b, (uint32_t)strlen(a[i].key), 4); bs(&b, a[i].key); bs(&b, a[i].val); ok &= rec(f, "UDAT", &b);
		}
	}
	for (int i = 0; i < src->nunum; i++) { bn(&b, (uint32_t)strtoul(src->unum[i].key, NULL, 10), 4); bs(&b, src->unum[i].val); ok &= rec(f, "UNUM", &b); }
	if (src->has_exp) {
		bn(&b, src->exp_time, 8); bn(&b, (uint32_t)src->nsrv, 4);
		for (int i = 0; i < src->nsrv; i++) {
			bn(&b, src->srv[i].external, 1); bn(&b, 0, 1); bn(&b, src->srv[i].port, 2);
			bn(&b, (uint32_t)strlen(src->srv[i].addr), 4); bs(&b, src->srv[i].addr);
		}
		ok &= rec(f, "EXPI", &b);
	}
	if (src->flags) { bn(&b, src->flags, 4); ok &= rec(f, "FLAG", &b); }
	bspot(&b, &x->scope.b); ok &= rec(f, "OBEG", &b);
	SPOT now = { 0, t_now(), 0 };
	bspot(&b, &now); ok &= rec(f, "EXPS", &b);
	for (int i = 0; i < src->nev; i++) {
		const EVT *e = &src->ev[i];
		if (!cams[e->cam] || !t_in(e->time, x->scope.b.time, x->scope.e.time)) continue;
		bn(&b, e->time, 8); bn(&b, e->type, 1); bn(&b, e->cam, 1); bn(&b, e->id, 1); bn(&b, 0, 1); bs(&b, e->label);
		ok &= rec(f, "EVNT", &b);
	}
	for (int i = 0; i < src->ntx; i++) {
		const TXT *t = &src->tx[i];
		if (!t_in(t->time, x->scope.b.time, x->scope.e.time)) continue;
		bn(&b, t->time, 8); bn(&b, t->ch, 1); bn(&b, 0, 3); bn(&b, t->rec, 4); bs(&b, t->text);
		ok &= rec(f, "TXIN", &b);
	}
	for (int i = 0; i < src->ngp; i++) {
		const GPSR *g = &src->gp[i];
		if (!t_in(g->time, x->scope.b.time, x->scope.e.time)) continue;
		bn(&b, g->time, 8); bs(&b, g->text); ok &= rec(f, "GPS ", &b);
	}
	free(b.p);
	return ok;
}
static void copy_data(INST *s, int step, double progress, int completed)
{
	PARAMS_CLIPCOPY_EX d = { NULL, 0, 0, 0, completed, progress, step };
	fire(s, 49, 0, &d);
}
static void copy_failed(INST *s, int ec)
{
	CLIP_COPY_ERROR_INFO e = { 0, ec, 3 };
	fire(s, 31, 0, &e);
	copy_data(s, S_TERMINATED, 0, 0);
}
/* measure with the copy's cameras, scope and split size */
static void measure(INST *s, SRC *src)
{
	free(s->c_idx); free(s->c_sec);
	s->c_nsec = plan(src, s->c_cams, &s->c_scope, s->c_split, &s->c_idx, &s->c_nidx, &s->c_sec);
}
static void end_section(INST *s, char *path)
{
	pthread_mutex_lock(&s->mu);
	s->c_writing = NULL;
	pthread_mutex_unlock(&s->mu);
	free(path);
}
static void job_copy(INST *s, SRC *src)
{
	s->c_cancel = 0;
	if (!s->c_path || !*s->c_path) { copy_failed(s, E_NO_TARGET); return; }
	measure(s, src);
	if (!s->c_nsec) { copy_failed(s, E_ARG); return; }
	int inst = ++s->c_instance, n = s->c_nsec, done = 0, last_pct = -1;
	copy_data(s, S_RUNNING, 0, 0);
	for (int k = 0; k < n; k++) {
		const SECT *x = &s->c_sec[k];
		CLIP_COPY_SECTION cs = { inst, k, n };
		char *path = section_path(s->c_path, k, n);
		fire(s, 62, 0, &cs);
		FILE *f = fopen(path, "wb");
		if (!f) { free(path); copy_failed(s, E_CREATE); return; }
		pthread_mutex_lock(&s->mu);
		s->c_writing = path;
		pthread_mutex_unlock(&s->mu);
		bool ok = write_header(f, s, src, s->c_cams, x);
		BUF b = { 0 };
		for (int j = x->first; ok && j <= x->last; j++) {
			pthread_mutex_lock(&s->mu);
			while (s->c_pause && !s->c_cancel) { s->c_paused_ack = 1; pthread_cond_broadcast(&s->cv); pthread_cond_wait(&s->cv, &s->mu); }
			s->c_paused_ack = 0;
			bool cancel = s->c_cancel;
			pthread_mutex_unlock(&s->mu);
			if (cancel) {
				fclose(f); unlink(path); end_section(s, path); free(b.p);
				copy_data(s, S_CANCELED, done * 100.0 / s->c_nidx, 0);
				fire(s, 22, 0, NULL);
				return;
			}
			frm_payload(src, &src->fr[s->c_idx[j]], &b);
			ok = rec(f, "FRM ", &b);
			int pct = (int)(++done * 100LL / s->c_nidx);
			if (pct != last_pct) {
				PROGRESS p = { pct, S_RUNNING };
				fire(s, 48, 0, &p);
				last_pct = pct;
			}
		}
		/* the metadata written for the copy's path so far (MetaDataWriter) ends each section */
		pthread_mutex_lock(&s->mu);
		if (ok && s->pend.has && s->pend_path && !strcmp(s->pend_path, s->c_path)) ok = write_meta(f, &s->pend, &b);
		pthread_mutex_unlock(&s->mu);
		free(b.p);
		if (fclose(f) != 0) ok = false;
		if (!ok) { unlink(path); end_section(s, path); copy_failed(s, E_WRITE); return; }
		end_section(s, path);
		fire(s, 63, 0, &cs);
	}
	if (s->player_path) {	/* the clip player, beside the copy */
		char *dir = strdup(s->c_path), *sl = strrchr(dir, '/'), *base = strrchr(s->player_path, '/'), *to;
		if (sl) *sl = 0;
		if (asprintf(&to, "%s/%s", sl ? dir : ".", base ? base + 1 : s->player_path) >= 0) {
			FILE *in = fopen(s->player_path, "rb"), *out = in ? fopen(to, "wb") : NULL;
			char buf[65536]; size_t r;
			while (out && (r = fread(buf, 1, sizeof buf, in)) > 0) fwrite(buf, 1, r, out);
			if (in) fclose(in);
			if (out) fclose(out);
			free(to);
		}
		free(dir);
	}
	PROGRESS p = { 100, S_COMPLETED };
	fire(s, 48, 0, &p);
	copy_data(s, S_COMPLETED, 100, 1);
}
static void run_job(INST *s, SRC *src, JOB *j)
{
	switch (j->kind) {
	case J_SCOPES: {
		SCOPE *r;
		LIST l = { (uint32_t)runs(src, j->cams, NCAM, &j->scope, &r), NULL };
		l.items = r;
		fire(s, 21, 0, &l);
		free(r);
		break;
	}
	case J_MEASURE:
		s->c_scope = j->scope;
		s->c_split = j->split;
		if (j->password) { free(s->c_password); s->c_password = j->password; j->password = NULL; }
		measure(s, src);
		for (int k = 0; k < s->c_nsec; k++) {
			PARAMS_CLIPCOPYSIZE_EX z = { (int64_t)s->c_sec[k].scope.b.time, (int64_t)s->c_sec[k].scope.e.time, s->c_sec[k].size, 1 };
			fire(s, 50, 0, &z);
		}
		fire(s, 23, 0, NULL);
		break;
	case J_SIZE: {
		PARAMS_CLIPCOPYSIZE z = { T_INVALID, T_INVALID, 0, 1 };
		uint64_t total = 0;
		for (int k = 0; k < s->c_nsec; k++) total += s->c_sec[k].size;
		if (s->c_nsec) { z.begin = s->c_sec[0].scope.b.time; z.end = s->c_sec[s->c_nsec - 1].scope.e.time; }
		z.size = (uint32_t)((total + 1023) / 1024);
		fire(s, 24, 0, &z);
		break;
	}
	case J_COPY:
		job_copy(s, src);
		break;
	}
	free(j->password);
}
static void *copier_main(void *arg)
{
	WARG a = *(WARG *)arg;
	INST *s = a.s;
	free(arg);
	pthread_mutex_lock(&s->mu);
	while (!s->c_quit && s->c_started == a.gen) {
		if (!s->jq_n) { pthread_cond_wait(&s->cv, &s->mu); continue; }
		JOB j = s->jq[0];
		memmove(s->jq, s->jq + 1, (size_t)--s->jq_n * sizeof j);
		SRC *src = src_retain(s->src);
		s->c_busy = j.kind == J_COPY;
		pthread_mutex_unlock(&s->mu);
		if (src) run_job(s, src, &j); else free(j.password);
		src_release(src);
		pthread_mutex_lock(&s->mu);
		s->c_busy = 0;
		pthread_cond_broadcast(&s->cv);
	}
	pthread_mutex_unlock(&s->mu);
	return NULL;
}
static bool add_job(INST *s, JOB *j)
{
	if (!s->src) { free(j->password); FAIL(E_NOT_OPENED, false); }
	pthread_mutex_lock(&s->mu);
	if (s->jq_n < (int)(sizeof s->jq / sizeof *s->jq)) s->jq[s->jq_n++] = *j; else free(j->password);
	if (!s->c_started) {
		WARG *a = malloc(sizeof *a);
		a->s = s; a->gen = s->c_started = __atomic_add_fetch(&g_gen, 1, __ATOMIC_RELAXED);
		s->c_quit = 0;
		pthread_create(&s->cth, NULL, copier_main, a);
	}
	pthread_cond_broadcast(&s->cv);
	pthread_mutex_unlock(&s->mu);
	return true;
}
static void flags_of(const uint8_t *chs, int len, uint8_t *cams)
{
	memset(cams, 0, NCAM);
	for (int c = 0; chs && c < len && c < NCAM; c++) cams[c] = chs[c] != 0;
}
EXPORT bool storage_requestClipCopyScopeList(int h, uint64_t b, uint64_t e, const uint8_t *chs, int len)
{
	ENTER(false);
	JOB j = { J_SCOPES, time_scope(b, e), { 0 }, 0, NULL };
	flags_of(chs, len, j.cams);
	memcpy(s->c_cams, j.cams, NCAM);
	return add_job(s, &j);
}
EXPORT bool storage_requestMeasureClipCopySize(int h, SCOPE *scope, uint32_t freeSize, const uint16_t *password)
{
	ENTER(false);
	JOB j = { J_MEASURE, *scope, { 0 }, freeSize, password ? u16to8(password) : NULL };
	return add_job(s, &j);
}
EXPORT bool storage_requestClipCopySize(int h) { ENTER(false); JOB j = { .kind = J_SIZE }; return add_job(s, &j); }
/* the copy's target: password, path, cameras and time scope */
EXPORT bool storage_encryptCopyClip(int h, CLIP_COPY_OPTION *o)
{
	ENTER(false);
	if (!s->src) FAIL(E_NOT_OPENED, false);
	char *path = from_vl(&o->path);
	if (!*path) { free(path); FAIL(E_ARG, false); }
	free(s->c_path); s->c_path = path;
	free(s->c_password); s->c_password = from_vl(&o->password);
	if (o->cameras.count > 0 && o->cameras.cameras) {
		memset(s->c_cams, 0, NCAM);
		for (int i = 0; i < o->cameras.count; i++) if (o->cameras.cameras[i] >= 0 && o->cameras.cameras[i] < NCAM) s->c_cams[o->cameras.cameras[i]] = 1;
	}
	/* the option has the times only: a measured scope of those times keeps its segments */
	if (!s->c_nsec || s->c_scope.b.time != (uint64_t)o->begin || s->c_scope.e.time != (uint64_t)o->end)
		s->c_scope = time_scope((uint64_t)o->begin, (uint64_t)o->end);
	return true;
}
EXPORT bool storage_requestClipCopy(int h, bool start)
{
	ENTER(false);
	if (!start) {
		if (!s->src) FAIL(E_NOT_OPENED, false);
		pthread_mutex_lock(&s->mu);
		s->c_cancel = 1; s->c_pause = 0;
		pthread_cond_broadcast(&s->cv);
		pthread_mutex_unlock(&s->mu);
		return true;
	}
	JOB j = { .kind = J_COPY };
	return add_job(s, &j);
}
static bool on_copier(INST *s) { return s->c_started && pthread_equal(s->cth, pthread_self()); }
/* cancels the running copy (it removes its partial file and calls back 22); with nothing running, 22 at once */
static bool cancel_copy(INST *s, bool wait)
{
	if (!s->src) FAIL(E_NOT_OPENED, false);
	pthread_mutex_lock(&s->mu);
	bool busy = s->c_busy || s->jq_n;
	for (int i = 0; i < s->jq_n; i++) free(s->jq[i].password);
	s->jq_n = 0;
	s->c_cancel = 1; s->c_pause = 0;
	pthread_cond_broadcast(&s->cv);
	while (wait && s->c_busy && !on_copier(s)) pthread_cond_wait(&s->cv, &s->mu);
	pthread_mutex_unlock(&s->mu);
	if (!busy) fire(s, 22, 0, NULL);
	return true;
}
EXPORT bool storage_requestCancelClipCopy(int h) { ENTER(false); return cancel_copy(s, false); }
EXPORT bool storage_requestCancelClipCopy_v2(int h, bool wait) { ENTER(false); return cancel_copy(s, wait); }
EXPORT bool storage_pauseClipCopy(int h, bool wait)
{
	ENTER(false);
	pthread_mutex_lock(&s->mu);
	bool busy = s->c_busy;
	if (busy) s->c_pause = 1;
	while (wait && s->c_busy && !s->c_paused_ack && !on_copier(s)) pthread_cond_wait(&s->cv, &s->mu);
	pthread_mutex_unlock(&s->mu);
	if (!busy) FAIL(E_ARG, false);
	return true;
}
EXPORT bool storage_clipCopyPaused(int h) { ENTER(false); return s->c_busy && s->c_paused_ack; }
EXPORT bool storage_resumeClipCopy(int h)
{
	ENTER(false);
	pthread_mutex_lock(&s->mu);
	bool paused = s->c_pause;
	s->c_pause = 0;
	pthread_cond_broadcast(&s->cv);
	pthread_mutex_unlock(&s->mu);
	if (!paused) FAIL(E_ARG, false);
	return true;
}
EXPORT bool storage_getClipCopyMeasuredInfo(int h, int section, SCOPE *scope, SPOT *originalBegin, uint64_t *duration, uint64_t *size)
{
	ENTER(false);
	if (section < 0 || section >= s->c_nsec) FAIL(E_ARG, false);
	const SECT *x = &s->c_sec[section];
	*scope = x->scope;
	*originalBegin = x->scope.b;
	*duration = (uint64_t)(t_ms(x->scope.e.time) - t_ms(x->scope.b.time));
	*size = x->size;
	return true;
}
EXPORT bool storage_supportsEncryptionClipCopy(int h, const uint8_t *cams, int len)
{
	ENTER(false);
	SRC *src = src_of(s);
	if (!src || !s->opened) FAIL(E_NOT_OPENED, false);
	int n = 0;
	for (int c = 0; cams && c < len; c++) if (cams[c]) { if (!has_cam(src, c)) FAIL(E_ARG, false); n++; }
	return n > 0;
}
static bool player_source(INST *s, const uint16_t *path)
{
	char *p = u16to8(path);
	struct stat st;
	if (!p || stat(p, &st) != 0) { free(p); FAIL(E_NO_FILE, false); }
	free(s->player_path);
	s->player_path = p;
	return true;
}
EXPORT bool storage_setClipPlayerSource(int h, int source, int generation, const uint16_t *path) { ENTER(false); (void)source; (void)generation; return player_source(s, path); }
EXPORT bool storage_setExternalClipPlayerSource(int h, int generation, const uint16_t *path) { ENTER(false); (void)generation; return player_source(s, path); }

/* ---- context based copies: measured at once on the caller's thread; they copy nothing ---- */
EXPORT bool storage_getAvailableContext(int h, uint32_t *id)
{
	ENTER(false);
	for (uint32_t i = 0; i < NCTX; i++)
		if (!s->ctx[i].used) { memset(&s->ctx[i], 0, sizeof s->ctx[i]); s->ctx[i].used = 1; *id = i; return true; }
	FAIL(E_ARG, false);
}
EXPORT bool storage_destroyContext(int h, uint32_t id)
{
	ENTER(false);
	CTX *x = ctx_of(s, id);
	if (!x) FAIL(E_ARG, false);
	free(x->idx); free(x->sec);
	for (int i = 0; i < x->nud; i++) { free(x->ud[i].key); free(x->ud[i].val); }
	free(x->ud);
	memset(x, 0, sizeof *x);
	return true;
}
EXPORT bool storage_requestContextClipCopyScopeList(int h, uint32_t id, uint64_t b, uint64_t e, const uint8_t *chs, int len)
{
	ENTER(false);
	CTX *x = ctx_of(s, id);
	if (!x) FAIL(E_ARG, false);
	if (!s->src) FAIL(E_NOT_OPENED, false);
	flags_of(chs, len, x->cams);
	SCOPE sc = time_scope(b, e), *r;
	LIST l = { (uint32_t)runs(s->src, x->cams, NCAM, &sc, &r), NULL };
	l.items = r;
	fire(s, 32, id, &l);
	free(r);
	return true;
}
EXPORT bool storage_requestContextMeasureClipCopySize(int h, uint32_t id, SCOPE *scope, uint32_t freeSize, const uint16_t *password)
{
	ENTER(false);
	(void)password;
	CTX *x = ctx_of(s, id);
	if (!x) FAIL(E_ARG, false);
	if (!s->src) FAIL(E_NOT_OPENED, false);
	x->scope = *scope; x->split = freeSize;
	free(x->idx); free(x->sec);
	x->nsec = plan(s->src, x->cams, &x->scope, x->split, &x->idx, &x->nidx, &x->sec);
	fire(s, 33, id, NULL);
	return true;
}
EXPORT bool storage_requestContextClipCopySize(int h, uint32_t id)
{
	ENTER(false);
	CTX *x = ctx_of(s, id);
	if (!x) FAIL(E_ARG, false);
	PARAMS_CLIPCOPYSIZE z = { T_INVALID, T_INVALID, 0, 1 };
	uint64_t total = 0;
	for (int k = 0; k < x->nsec; k++) total += x->sec[k].size;
	if (x->nsec) { z.begin = x->sec[0].scope.b.time; z.end = x->sec[x->nsec - 1].scope.e.time; }
	z.size = (uint32_t)((total + 1023) / 1024);
	fire(s, 34, id, &z);
	return true;
}
EXPORT bool storage_requestContextCancelClipCopy(int h, uint32_t id)
{
	ENTER(false);
	if (!ctx_of(s, id)) FAIL(E_ARG, false);
	fire(s, 35, id, NULL);
	return true;
}

/* stops the player, the copier and a frame load of another thread */
static void stop_workers(INST *s)
{
	pthread_mutex_lock(&s->mu);
	pthread_t p = s->pth, c = s->cth;
	int ps = s->p_started, cs = s->c_started;
	if (s->fl_running) { s->fl_stop = 1; s->fl_paused = 0; }
	s->p_quit = 1; s->p_started = 0; s->pq_n = 0; s->p_playing = 0;
	for (int i = 0; i < s->jq_n; i++) free(s->jq[i].password);
	s->c_quit = 1; s->c_started = 0; s->jq_n = 0; s->c_cancel = 1; s->c_pause = 0;
	pthread_cond_broadcast(&s->cv);
	pthread_mutex_unlock(&s->mu);
	if (ps) { if (pthread_equal(p, pthread_self())) pthread_detach(p); else pthread_join(p, NULL); }
	if (cs) { if (pthread_equal(c, pthread_self())) pthread_detach(c); else pthread_join(c, NULL); }
	pthread_mutex_lock(&s->mu);
	while (s->fl_running && !pthread_equal(s->fl_thread, pthread_self())) pthread_cond_wait(&s->cv, &s->mu);
	pthread_mutex_unlock(&s->mu);
}
