/*
 * Stand-in for taldetecAudioWin64.dll (the taldetec audio library, for recorders whose audio does
 * not go through watch): the functions of sdk/src/Audio.cs that Audio and AudioWrapper call.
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
 * Handles, channels and callbacks: standin_dispatch.h; the recorder: standin_recorder.h.
 */
#include <stdbool.h>
#include <stdint.h>
#include <string.h>

#define EXPORT __attribute__((visibility("default")))

enum { KINDS = 7 };
enum { ON_CONNECTED = 0, ON_DISCONNECTED = 1, ON_SELECTED_AUDIO_CHANNEL = 2, ON_SPEAKER_OPENED = 3,
       ON_SPEAKER_CLOSED = 4, ON_MIC_OPENED = 5, ON_MIC_CLOSED = 6 };

typedef struct {
	int state; bool closing; void *attachment; bool speaker, mic; int selected; uint16_t port;
} CONN;

#include "standin_recorder.h"
#include "standin_dispatch.h"

/////////////////////////////////////////////////////////////////////////////

EXPORT int32_t audio_initialize (void) { return moduleNew(); }
EXPORT void audio_finalize (int32_t h) { moduleFree(h); }

EXPORT void audio_startup (int32_t h, int32_t maxChannels, void *hwndMain)
{
	(void) hwndMain;
	moduleStartup(h, maxChannels);
}

/* Closes every connection without callbacks. */
EXPORT void audio_cleanup (int32_t h) { moduleCleanup(h); }
EXPORT void audio_registerCallback (int32_t h, int32_t type, LISTENER fn) { moduleRegister(h, type, fn); }

EXPORT int32_t audio_connect (int32_t h, const uint16_t *siteName, const uint16_t *siteAddress,
	const uint16_t *userName, const uint16_t *userPassword, int32_t port, int32_t isPasswordEncrypted,
	void *attachment)
{
	(void) userName; (void) userPassword; (void) isPasswordEncrypted;
	int ch = -1;
	pthread_mutex_lock(&mx);
	if ((u16len(siteAddress) || u16len(siteName)) && (ch = channelOpen(h, attachment)) >= 0) {
		handles[h].ch[ch].port = (uint16_t) port;
		post(h, ON_CONNECTED, ch, (uintptr_t) ch, NULL, CONNECTED);
		post(h, ON_SELECTED_AUDIO_CHANNEL, ch, 0, NULL, -1);
	}
	pthread_mutex_unlock(&mx);
	return ch;
}

EXPORT void audio_disconnect (int32_t h, int32_t ch) { channelClose(h, ch, ON_DISCONNECTED); }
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

EXPORT int32_t audio_getProductInfo (int32_t h, int32_t ch, int32_t query, void *target, uint32_t size)
{
	pthread_mutex_lock(&mx);
	CONN *c = conn(h, ch);
	uint16_t port = c ? c->port : 0;
	pthread_mutex_unlock(&mx);
	return c ? productInfo(query, port, false, target, size) : 0;
}
