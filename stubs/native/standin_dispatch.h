/*
 * Handles, connections and the callback dispatch thread of the recorder stand-ins (admin.c,
 * audio.c, watch.c). Each stand-in is built alone (build.sh), so everything here is static inline
 * and the state is the including library's own.
 *
 * The includer defines, before including this: KINDS (how many callback kinds) and CONN (one
 *   connection), with the members `int state; bool closing; void *attachment;`.
 * Handles 0..15 (moduleNew); moduleStartup gives a handle up to 16 channels (connections);
 *   channelOpen takes the first free one.
 * Callbacks run on one dispatch thread in the order posted; a payload (malloc'd) is the lparam and
 *   is freed after the call, else lparam is the value posted. An event with newState >= 0 sets its
 *   channel's state just before its callback (IDLE also ends the closing).
 * post, postEvent, drop, conn and channelOpen want mx held; the others take it.
 */
#ifndef STANDIN_DISPATCH_H
#define STANDIN_DISPATCH_H

#include <pthread.h>
#include <stdbool.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

enum { MAX_HANDLES = 16, MAX_CHANNELS = 16 };
enum { IDLE = 0, CONNECTING = 1, CONNECTED = 2 };

typedef void (*LISTENER)(int32_t hModule, uintptr_t wParam, intptr_t lParam);

#pragma pack(push, 1)
typedef struct { uint32_t _reason; void *_attachment; } PARAM_DISCONNECT;
#pragma pack(pop)

typedef struct { bool used; int maxChannels; LISTENER cb[KINDS]; CONN ch[MAX_CHANNELS]; } MODULE;

typedef struct EVENT {
	struct EVENT *next; int h, type, ch, newState; uintptr_t w; intptr_t l; void *payload;
} EVENT;

static MODULE handles[MAX_HANDLES];
static pthread_mutex_t mx = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t queued = PTHREAD_COND_INITIALIZER, done = PTHREAD_COND_INITIALIZER;
static EVENT *head, *tail;
static pthread_t dispatcher;
static bool dispatcherRunning;
static int busyHandle = -1;

static inline void *dispatch (void *arg)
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
		if (fn) fn(e->h, e->w, e->payload ? (intptr_t) e->payload : e->l);
		free(e->payload);
		free(e);
		pthread_mutex_lock(&mx);
		busyHandle = -1;
		pthread_cond_broadcast(&done);
	}
	return NULL;
}

/* Queues one callback; lparam is payload (malloc'd, freed after the call) or else l. */
static inline void postEvent (int h, int type, int ch, uintptr_t w, intptr_t l, void *payload, int newState)
{
	EVENT *e = calloc(1, sizeof *e);
	e->h = h; e->type = type; e->ch = ch; e->w = w; e->l = l; e->payload = payload; e->newState = newState;
	if (tail) tail->next = e; else head = e;
	tail = e;
	if (!dispatcherRunning) {
		dispatcherRunning = true;
		pthread_create(&dispatcher, NULL, dispatch, NULL);
		pthread_detach(dispatcher);
	}
	pthread_cond_signal(&queued);
}

static inline void post (int h, int type, int ch, uintptr_t w, void *payload, int newState)
{
	postEvent(h, type, ch, w, 0, payload, newState);
}

/* Drops the queued callbacks of h and waits for one running (unless called from inside it). */
static inline void drop (int h)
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

static inline bool validHandle (int h) { return h >= 0 && h < MAX_HANDLES && handles[h].used; }

/* The connected channel, or NULL. */
static inline CONN *conn (int h, int ch)
{
	if (!validHandle(h) || ch < 0 || ch >= handles[h].maxChannels) return NULL;
	CONN *c = &handles[h].ch[ch];
	return c->state == CONNECTED && !c->closing ? c : NULL;
}

/////////////////////////////////////////////////////////////////////////////
// What the libraries' exports of the same names do (the lock is taken here).

static inline int32_t moduleNew (void)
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

static inline void moduleFree (int32_t h)
{
	pthread_mutex_lock(&mx);
	if (validHandle(h)) {
		drop(h);
		memset(&handles[h], 0, sizeof handles[h]);
	}
	pthread_mutex_unlock(&mx);
}

static inline void moduleStartup (int32_t h, int32_t maxChannels)
{
	pthread_mutex_lock(&mx);
	if (validHandle(h))
		handles[h].maxChannels = maxChannels < 0 ? 0 : maxChannels > MAX_CHANNELS ? MAX_CHANNELS : maxChannels;
	pthread_mutex_unlock(&mx);
}

/* Closes every connection without callbacks. */
static inline void moduleCleanup (int32_t h)
{
	pthread_mutex_lock(&mx);
	if (validHandle(h)) {
		drop(h);
		memset(handles[h].ch, 0, sizeof handles[h].ch);
		handles[h].maxChannels = 0;
	}
	pthread_mutex_unlock(&mx);
}

static inline void moduleRegister (int32_t h, int32_t type, LISTENER fn)
{
	pthread_mutex_lock(&mx);
	if (validHandle(h) && type >= 0 && type < KINDS) handles[h].cb[type] = fn;
	pthread_mutex_unlock(&mx);
}

/* Takes the first free channel of h (mx held), cleared and CONNECTING, or gives -1. */
static inline int channelOpen (int h, void *attachment)
{
	if (!validHandle(h)) return -1;
	for (int i = 0; i < handles[h].maxChannels; i++) {
		CONN *c = &handles[h].ch[i];
		if (c->state == IDLE && !c->closing) {
			memset(c, 0, sizeof *c);
			c->attachment = attachment;
			c->state = CONNECTING;
			return i;
		}
	}
	return -1;
}

/* Starts closing a channel; callback `type` gets PARAM_DISCONNECT {0 = disconnect call, attachment}. */
static inline void channelClose (int32_t h, int32_t ch, int type)
{
	pthread_mutex_lock(&mx);
	if (validHandle(h) && ch >= 0 && ch < handles[h].maxChannels) {
		CONN *c = &handles[h].ch[ch];
		if (c->state != IDLE && !c->closing) {
			c->closing = true;
			PARAM_DISCONNECT *p = calloc(1, sizeof *p);
			p->_reason = 0;
			p->_attachment = c->attachment;
			post(h, type, ch, (uintptr_t) ch, p, IDLE);
		}
	}
	pthread_mutex_unlock(&mx);
}

static inline int stateOf (int32_t h, int32_t ch)
{
	int s = IDLE;
	pthread_mutex_lock(&mx);
	if (validHandle(h) && ch >= 0 && ch < handles[h].maxChannels) s = handles[h].ch[ch].state;
	pthread_mutex_unlock(&mx);
	return s;
}

#endif
