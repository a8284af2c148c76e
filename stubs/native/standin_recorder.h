/*
 * The simulated recorder of the recorder stand-ins (admin.c, audio.c, watch.c): what it has, the
 * host a connect call names, the file that keeps its alarm outputs and its product info. Each
 * stand-in is built alone (build.sh), so everything here is static inline.
 */
#ifndef STANDIN_RECORDER_H
#define STANDIN_RECORDER_H

#include <stdbool.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#include "standin_text.h"

enum { CAMERAS = 4, ALARM_INS = 4, ALARM_OUTS = 2, AUDIO_INS = 4, AUDIO_OUTS = 1, STREAMS = 2, HOST_LEN = 128 };

/* The host of a connect call (siteAddress, or siteName when the address is empty) in ASCII, '_'
 * for other characters; false when it is empty or too long. */
static inline bool hostOf (const uint16_t *siteName, const uint16_t *siteAddress, char host[HOST_LEN])
{
	const uint16_t *s = u16len(siteAddress) ? siteAddress : siteName;
	size_t n = u16len(s);
	if (n == 0 || n >= HOST_LEN) return false;
	for (size_t k = 0; k <= n; k++) host[k] = s[k] < 0x80 ? (char) s[k] : '_';
	return true;
}

/* ${TMPDIR:-/tmp}/taldetec-standin-<host>.alarmout: one byte 0/1 per alarm output. */
static inline void alarmPath (const char *host, char *path, size_t size)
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

/* The alarm outputs' states (missing file: all off). */
static inline void readAlarmOuts (const char *host, uint8_t states[ALARM_OUTS])
{
	char path[512];
	alarmPath(host, path, sizeof path);
	memset(states, 0, ALARM_OUTS);
	FILE *f = fopen(path, "rb");
	if (f) {
		if (fread(states, 1, ALARM_OUTS, f) != ALARM_OUTS) memset(states, 0, ALARM_OUTS);
		fclose(f);
	}
}

static inline int putValue (void *target, uint32_t size, const void *value, uint32_t valueSize)
{
	if (!target || size < valueSize) return 0;
	memcpy(target, value, valueSize);
	return 1;
}

/* PRODUCT_INFO.QUERY_* (WPROD_QUERY) answers: 1 when target (size bytes) got it, else 0. Every
 * service port is `port`; watchAudio answers QUERY_WATCH_AUDIO (36). */
static inline int productInfo (int32_t query, uint16_t port, bool watchAudio, void *target, uint32_t size)
{
	uint8_t b;
	uint32_t id = 0x5354;
	const char *text = NULL;
	switch (query) {
	case 1: b = CAMERAS; break;
	case 2: b = ALARM_INS; break;
	case 3: b = ALARM_OUTS; break;
	case 5: b = AUDIO_INS; break;
	case 6: b = AUDIO_OUTS; break;
	case 40: b = STREAMS; break;
	case 36: b = watchAudio; break;
	case 24: case 25: case 26: case 27: case 38: case 41: b = 1; break;
	case 28: case 29: case 30: case 31: return putValue(target, size, &port, sizeof port);
	case 32: return putValue(target, size, &id, sizeof id);
	case 21: text = "02:00:00:00:00:01"; break;
	case 22: text = "standin"; break;
	case 23: text = "1.0.0"; break;
	default: return 0;
	}
	return text ? putValue(target, size, text, (uint32_t) strlen(text) + 1) : putValue(target, size, &b, 1);
}

#endif
