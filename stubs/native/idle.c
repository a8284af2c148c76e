/*
 * Stand-in for PKIdleCsSampler.dll (the idle video-analytics sampler): the functions of
 * solnevo.detector/src/Idle.cs. Nothing is learned or tracked: the one "object" of a frame is the box
 * of its non-black pixels.
 *
 * idle_initialize gives handles 1, 2, ... (0 past the 16th); each handle is a sampler of its own
 *   (its callbacks and matrix), and a call with another handle does nothing (0).
 * idle_registerCallbacks keeps the seven callbacks (StdCall on Windows, plain C calls here); only
 *   on_iv_live_info is ever called.
 * idle_convertToCvMatrices(h, pic, width, height, out, max): pic is a decoded YUV 4:2:0 picture
 *   (PARAMD_PICTURE: void* _data[4] = Y, U, V; uint32_t _linesize[4]). It makes ONE matrix, the
 *   whole frame (detection id 0; the sampler's quadrant matrices, ids 1 to 4, are not made):
 *   CV_MATRIX {int32 _row = height; int32 _col = width; uint8* _data} with packed 8-bit BGR rows
 *   (BT.601, limited range: Y 16 and below is black, 235 white). Returns the count (0 when max < 1
 *   or there is no Y plane). The sampler keeps the pixels until idle_clearCvMatrices.
 * idle_requestDetect(h, id, data, tick, col, row): finds the box of the pixels of the BGR frame
 *   with any channel above 0 and calls on_iv_live_info(id, &IV_LIVE_INFO) before returning:
 *   one IV_OBJECT {int32 _type = 256; float _l, _t, _r, _b} with the box normalized to the frame
 *   (left/top of the first pixel, right/bottom past the last: a square at x 16..31 of 64 gives
 *   0.25..0.5), or none for an all-black frame. The object list lives during the call only.
 *   Returns 1 (0 for no data or an empty frame, with no report). tick is not used.
 * idle_closeDetector: frees the matrices. The reports are made within idle_requestDetect, so none
 *   is pending when the detector closes; a later request is taken again.
 */
#include <stdint.h>
#include <stdlib.h>

#define EXPORT __attribute__((visibility("default")))

enum { OBJECT_TYPE = 256 };

typedef struct { uint8_t *_data[4]; uint32_t _linesize[4]; } PARAMD_PICTURE;
typedef struct { int32_t _row; int32_t _col; uint8_t *_data; } CV_MATRIX;
typedef struct { int32_t _type; float _l, _t, _r, _b; } IV_OBJECT;
typedef struct { int32_t _objectsCount; IV_OBJECT *_objects; } IV_METADATA_INFO;
typedef struct { IV_METADATA_INFO _metaDataInfo; } IV_LIVE_INFO;

typedef void (*FN)(void);
typedef void (*FN_ON_IV_LIVE_INFO)(int32_t id, IV_LIVE_INFO *info);

enum { MAX_SAMPLERS = 16 };
typedef struct { FN_ON_IV_LIVE_INFO onIVLiveInfo; uint8_t *matrix; } SAMPLER;
static SAMPLER s_samplers[MAX_SAMPLERS];
static int32_t s_given;

static SAMPLER *sampler(int32_t h)
{
	return h >= 1 && h <= MAX_SAMPLERS ? &s_samplers[h - 1] : NULL;
}

EXPORT int32_t idle_initialize(void)
{
	int32_t h = __atomic_add_fetch(&s_given, 1, __ATOMIC_SEQ_CST);
	return h <= MAX_SAMPLERS ? h : 0;
}

EXPORT const char *idle_getVersion(int32_t h)
{
	(void)h;
	return "idle stand-in 1.0";
}

EXPORT void idle_registerCallbacks(int32_t h, FN onIVInfo, FN onVAEvent, FN onIVResult,
	FN_ON_IV_LIVE_INFO onIVLiveInfo, FN onIVException, FN onAREvent, FN onARLog)
{
	(void)onIVInfo; (void)onVAEvent; (void)onIVResult; (void)onIVException; (void)onAREvent; (void)onARLog;
	SAMPLER *s = sampler(h);
	if (s)
		s->onIVLiveInfo = onIVLiveInfo;
}

EXPORT void idle_clearCvMatrices(int32_t h)
{
	SAMPLER *s = sampler(h);
	if (s) {
		free(s->matrix);
		s->matrix = NULL;
	}
}

static uint8_t clamp(int v)
{
	return (uint8_t)(v < 0 ? 0 : v > 255 ? 255 : v);
}

EXPORT int32_t idle_convertToCvMatrices(int32_t h, const PARAMD_PICTURE *pic, int32_t width, int32_t height, CV_MATRIX *out, int32_t max)
{
	SAMPLER *s = sampler(h);
	if (!s || max < 1 || !pic->_data[0] || width <= 0 || height <= 0)
		return 0;
	idle_clearCvMatrices(h);
	s->matrix = malloc((size_t)width * height * 3);
	for (int y = 0; y < height; y++) {
		for (int x = 0; x < width; x++) {
			int c = pic->_data[0][y * pic->_linesize[0] + x] - 16;
			int d = pic->_data[1] ? pic->_data[1][y / 2 * pic->_linesize[1] + x / 2] - 128 : 0;
			int e = pic->_data[2] ? pic->_data[2][y / 2 * pic->_linesize[2] + x / 2] - 128 : 0;
			uint8_t *bgr = s->matrix + ((size_t)y * width + x) * 3;
			bgr[0] = clamp((298 * c + 516 * d + 128) >> 8);
			bgr[1] = clamp((298 * c - 100 * d - 208 * e + 128) >> 8);
			bgr[2] = clamp((298 * c + 409 * e + 128) >> 8);
		}
	}
	out[0]._row = height;
	out[0]._col = width;
	out[0]._data = s->matrix;
	return 1;
}

EXPORT int32_t idle_requestDetect(int32_t h, int32_t id, const uint8_t *data, uint32_t tick, int32_t col, int32_t row)
{
	(void)tick;
	SAMPLER *s = sampler(h);
	if (!s || !data || col <= 0 || row <= 0)
		return 0;
	int l = col, t = row, r = -1, b = -1;
	for (int y = 0; y < row; y++) {
		for (int x = 0; x < col; x++) {
			const uint8_t *p = data + ((size_t)y * col + x) * 3;
			if (p[0] | p[1] | p[2]) {
				if (x < l) l = x;
				if (x > r) r = x;
				if (y < t) t = y;
				if (y > b) b = y;
			}
		}
	}
	IV_OBJECT obj = { OBJECT_TYPE, (float)l / col, (float)t / row, (float)(r + 1) / col, (float)(b + 1) / row };
	IV_LIVE_INFO info = { { r < 0 ? 0 : 1, &obj } };
	if (s->onIVLiveInfo)
		s->onIVLiveInfo(id, &info);
	return 1;
}

EXPORT void idle_closeDetector(int32_t h)
{
	idle_clearCvMatrices(h);
}
