/*
 * Stand-in for PKDecoder.dll (the video decoder library): the functions App/src/Decoder.cs
 * declares. The "compressed" frame is the storage stand-in's raw frame data (see storage.c): 32-bit
 * BGRA pixels (bytes B, G, R, A), width*height, top row first. decompress_v2 turns it into the
 * caller's I420 picture (BT.601, limited range): the Y plane (width bytes a row), then U and V
 * ((width+1)/2 bytes a row, (height+1)/2 rows each), tightly packed at _lpDecompData; each chroma
 * sample is the average of its 2x2 pixels. The result's DTS is the frame's PTS, one thread.
 *
 * PARAMD_DECODERS_V2 and PARAMD_DECODERS_RESULT follow sdk/src/PARAMD_DECODERS_V2.cs and
 * PARAMD_DECODERS_RESULT.cs.
 */
#include <stdbool.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define EXPORT __attribute__((visibility("default")))

typedef struct {
	uint32_t dwSize; uint16_t camId; uint8_t decoderType, frameType, field, volHeader; uint16_t width, height;
	const uint8_t *comp; uint32_t compSize; uint8_t *decomp; int64_t pts; uint8_t threads;
} PARAMD_DECODERS_V2;
typedef struct { int64_t dts; int32_t result; int32_t threads; } PARAMD_DECODERS_RESULT;

#define MAX_DECODERS 1024
static bool g_used[MAX_DECODERS];

EXPORT int decoder_create(void)
{
	for (int i = 0; i < MAX_DECODERS; i++) if (!__atomic_test_and_set(&g_used[i], __ATOMIC_ACQ_REL)) return i;
	return -1;
}

EXPORT void decoder_destroy(int h)
{
	if (h >= 0 && h < MAX_DECODERS) __atomic_clear(&g_used[h], __ATOMIC_RELEASE);
}

EXPORT int decoder_pictureBufLen(int w, int h, int components)
{
	if (w <= 0 || h <= 0) return 0;
	return components > 0 ? w * h * components : w * h + 2 * ((w + 1) / 2) * ((h + 1) / 2);
}

static uint8_t y_of(const uint8_t *p) { return (uint8_t)(((66 * p[2] + 129 * p[1] + 25 * p[0] + 128) >> 8) + 16); }

EXPORT bool decoder_decompress_v2(int h, PARAMD_DECODERS_V2 *in, PARAMD_DECODERS_RESULT *out)
{
	if (h < 0 || h >= MAX_DECODERS || !g_used[h] || !in || !out) return false;
	int w = in->width, ht = in->height, cw = (w + 1) / 2, chh = (ht + 1) / 2;
	out->dts = -1;
	out->result = 0;
	out->threads = 1;
	if (w <= 0 || ht <= 0 || !in->comp || !in->decomp || in->compSize < (uint32_t)w * ht * 4) return false;
	uint8_t *Y = in->decomp, *U = Y + (size_t)w * ht, *V = U + (size_t)cw * chh;
	for (int y = 0; y < ht; y++)
		for (int x = 0; x < w; x++) Y[(size_t)y * w + x] = y_of(in->comp + ((size_t)y * w + x) * 4);
	for (int y = 0; y < chh; y++)
		for (int x = 0; x < cw; x++) {
			int r = 0, g = 0, b = 0, n = 0;
			for (int dy = 0; dy < 2; dy++)
				for (int dx = 0; dx < 2; dx++) {
					int sx = 2 * x + dx, sy = 2 * y + dy;
					if (sx >= w || sy >= ht) continue;
					const uint8_t *p = in->comp + ((size_t)sy * w + sx) * 4;
					b += p[0]; g += p[1]; r += p[2]; n++;
				}
			r /= n; g /= n; b /= n;
			U[(size_t)y * cw + x] = (uint8_t)(((-38 * r - 74 * g + 112 * b + 128) >> 8) + 128);
			V[(size_t)y * cw + x] = (uint8_t)(((112 * r - 94 * g - 18 * b + 128) >> 8) + 128);
		}
	out->dts = in->pts;
	return true;
}
