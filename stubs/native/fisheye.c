/*
 * Stand-in for G2FishEye.dll (the fisheye dewarping library): the functions App/src/
 * G2FishEye.cs declares. A context keeps what it is told: open or closed, mount, view mode,
 * filter, the input and output pictures with their format, and up to four panes' positions
 * (pan, tilt, zoom; coord 1 sets them, 2 adds to them). Rendering copies the input picture into the
 * output one, scaled to the output size (nearest pixel); it does not dewarp. Formats are the
 * FourCC values of G2FishEyeDefs: I420 (planes 0..2, chroma at half size) and ARGB (one packed
 * 4-byte plane; its line size is one row).
 * Statuses: 0 ok; -1 no such context or nothing to render; -2 not open; -3 bad argument.
 *
 * G2FISHEYE_PICTURE: void *data[4]; int32_t lineSize[4]; int32_t width, height; void *signature;
 * int32_t signatureLen (G2FishEyePicture in G2FishEye.cs).
 */
#include <stdbool.h>
#include <stdint.h>
#include <string.h>

#define EXPORT __attribute__((visibility("default")))

#define FOURCC_I420 0x30323449
#define FOURCC_ARGB 0x42475241

typedef struct { void *data[4]; int32_t lineSize[4]; int32_t width, height; void *signature; int32_t signatureLen; } PICTURE;

#define MAX_CTX 256
static struct {
	bool used, open, hasPicture;
	int mount, view, filter, format;
	PICTURE in, out;
	double pos[4][3];
} g[MAX_CTX];

#define CTX(h) if (h < 0 || h >= MAX_CTX || !g[h].used) return -1

EXPORT int G2FishEye_create(void)
{
	for (int i = 0; i < MAX_CTX; i++)
		if (!g[i].used) {
			memset(&g[i], 0, sizeof g[i]);
			g[i].used = true;
			for (int p = 0; p < 4; p++) { g[i].pos[p][0] = 90; g[i].pos[p][1] = 90; g[i].pos[p][2] = 180; }
			return i;
		}
	return -1;
}

EXPORT void G2FishEye_destroy(int h) { if (h >= 0 && h < MAX_CTX) g[h].used = false; }
EXPORT int G2FishEye_open(int h) { CTX(h); g[h].open = true; return 0; }
EXPORT int G2FishEye_close(int h) { CTX(h); g[h].open = false; return 0; }
EXPORT int G2FishEye_update(int h) { CTX(h); return g[h].open ? 0 : -2; }
EXPORT int G2FishEye_setViewMode(int h, int view) { CTX(h); g[h].view = view; return 0; }
EXPORT int G2FishEye_getViewMode(int h, int *view) { CTX(h); if (!view) return -3; *view = g[h].view; return 0; }
EXPORT int G2FishEye_setFilter(int h, int filter) { CTX(h); g[h].filter = filter; return 0; }
EXPORT int G2FishEye_setMountType(int h, int mount) { CTX(h); g[h].mount = mount; return 0; }

EXPORT int G2FishEye_setPicture(int h, const PICTURE *in, const PICTURE *out, int format)
{
	CTX(h);
	if (!in || !out || (format != FOURCC_I420 && format != FOURCC_ARGB)) return -3;
	g[h].in = *in;
	g[h].out = *out;
	g[h].format = format;
	g[h].hasPicture = true;
	return 0;
}

EXPORT int G2FishEye_setPosition(int h, int pane, double *pan, double *tilt, double *zoom, int coord)
{
	CTX(h);
	if (pane < 0 || pane >= 4 || !pan || !tilt || !zoom || (coord != 1 && coord != 2)) return -3;
	double v[3] = { *pan, *tilt, *zoom };
	for (int k = 0; k < 3; k++) g[h].pos[pane][k] = coord == 1 ? v[k] : g[h].pos[pane][k] + v[k];
	return 0;
}

EXPORT int G2FishEye_getPosition(int h, int pane, double *pan, double *tilt, double *zoom)
{
	CTX(h);
	if (pane < 0 || pane >= 4 || !pan || !tilt || !zoom) return -3;
	*pan = g[h].pos[pane][0];
	*tilt = g[h].pos[pane][1];
	*zoom = g[h].pos[pane][2];
	return 0;
}

static void copy_plane(const uint8_t *s, int sls, int sw, int sh, uint8_t *d, int dls, int dw, int dh, int bpp)
{
	for (int y = 0; y < dh; y++) {
		int sy = (int)((int64_t)y * sh / dh);
		for (int x = 0; x < dw; x++) {
			int sx = (int)((int64_t)x * sw / dw);
			memcpy(d + (size_t)y * dls + (size_t)x * bpp, s + (size_t)sy * sls + (size_t)sx * bpp, bpp);
		}
	}
}

EXPORT int G2FishEye_render(int h, bool update)
{
	(void)update;
	CTX(h);
	if (!g[h].open) return -2;
	PICTURE *i = &g[h].in, *o = &g[h].out;
	if (!g[h].hasPicture || i->width <= 0 || i->height <= 0 || o->width <= 0 || o->height <= 0 || !i->data[0] || !o->data[0]) return -1;
	if (g[h].format == FOURCC_ARGB) {
		copy_plane(i->data[0], i->lineSize[0], i->width, i->height, o->data[0], o->lineSize[0], o->width, o->height, 4);
		return 0;
	}
	for (int p = 0; p < 3; p++) {
		if (!i->data[p] || !o->data[p]) return -1;
		int sw = p ? (i->width + 1) / 2 : i->width, sh = p ? (i->height + 1) / 2 : i->height;
		int dw = p ? (o->width + 1) / 2 : o->width, dh = p ? (o->height + 1) / 2 : o->height;
		copy_plane(i->data[p], i->lineSize[p], sw, sh, o->data[p], o->lineSize[p], dw, dh, 1);
	}
	return 0;
}
