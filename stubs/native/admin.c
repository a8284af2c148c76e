/*
 * Stand-in for taldetecAdminWin64.dll (the taldetec admin library): the functions of
 * sdk/src/Admin.cs that the Admin class calls. No network: connecting to the host named in the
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
 *   camera[i] 1 for each camera, alarm[i] the state of alarm output i, record 1 while a camera
 *   is there (the recorder records every camera it has; no call switches recording).
 * Handles, channels and callbacks: standin_dispatch.h; the recorder: standin_recorder.h.
 */
#include <stdbool.h>
#include <stdint.h>
#include <string.h>

#define EXPORT __attribute__((visibility("default")))

enum { KINDS = 3 };
enum { ON_CONNECTED = 0, ON_DISCONNECTED = 1, ON_ALARM_OUT_STATUS_CHANGED = 2 };

#pragma pack(push, 1)
typedef struct { uint8_t camera[16]; uint8_t alarm[16]; int32_t record; } SystemCheck;
#pragma pack(pop)

#include "standin_recorder.h"

typedef struct {
	int state; bool closing; void *attachment; char host[HOST_LEN]; uint8_t reported[ALARM_OUTS];
} CONN;

#include "standin_dispatch.h"

/////////////////////////////////////////////////////////////////////////////

EXPORT int32_t admin_initialize (void) { return moduleNew(); }
EXPORT void admin_finalize (int32_t h) { moduleFree(h); }

EXPORT void admin_startup (int32_t h, int32_t maxChannels, int32_t maxCallbackChannels, int32_t callbackPort)
{
	(void) maxCallbackChannels; (void) callbackPort;
	moduleStartup(h, maxChannels);
}

/* Closes every connection without callbacks. */
EXPORT void admin_cleanup (int32_t h) { moduleCleanup(h); }
EXPORT void admin_registerCallback (int32_t h, int32_t type, LISTENER fn) { moduleRegister(h, type, fn); }

EXPORT int32_t admin_connect (int32_t h, const uint16_t *siteName, const uint16_t *siteAddress,
	const uint16_t *userName, const uint16_t *userPassword, int32_t adminPort, int32_t watchPort,
	int32_t isPasswordEncrypted, void *attachment)
{
	(void) userName; (void) userPassword; (void) adminPort; (void) watchPort; (void) isPasswordEncrypted;
	char host[HOST_LEN];
	int ch = -1;
	pthread_mutex_lock(&mx);
	if (hostOf(siteName, siteAddress, host) && (ch = channelOpen(h, attachment)) >= 0) {
		CONN *c = &handles[h].ch[ch];
		memcpy(c->host, host, sizeof host);
		memset(c->reported, 0xFF, sizeof c->reported);
		post(h, ON_CONNECTED, ch, (uintptr_t) ch, NULL, CONNECTED);
	}
	pthread_mutex_unlock(&mx);
	return ch;
}

EXPORT void admin_disconnect (int32_t h, int32_t ch) { channelClose(h, ch, ON_DISCONNECTED); }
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
				postEvent(h, ON_ALARM_OUT_STATUS_CHANGED, ch, (uintptr_t) i, states[i], NULL, -1);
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
		status->record = memchr(status->camera, 1, sizeof status->camera) != NULL;
	}
	pthread_mutex_unlock(&mx);
}
