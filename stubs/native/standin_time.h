/*
 * Calendar and TIME64 (the ordered encoding documented at the top of foundation.c) for the
 * stand-ins that include it, and the spot order of common_compareSpots. Each stand-in is built
 * alone (build.sh), so everything here is static inline.
 */
#ifndef STANDIN_TIME_H
#define STANDIN_TIME_H

#include <stdbool.h>
#include <stdint.h>
#include <time.h>

#define T_INVALID 0xFFFFFFFFFFFFFFFFULL
#define ID_INVALID 0xFFFFFFFFU
#define MS_PER_DAY 86400000LL

/* the parts of a TIME64 */
#define F_YEAR(v)   ((int)(((v) >> 36) & 0x3FFF))
#define F_MONTH(v)  ((int)(((v) >> 32) & 0xF))
#define F_DAY(v)    ((int)(((v) >> 27) & 0x1F))
#define F_HOUR(v)   ((int)(((v) >> 22) & 0x1F))
#define F_MINUTE(v) ((int)(((v) >> 16) & 0x3F))
#define F_SECOND(v) ((int)(((v) >> 10) & 0x3F))
#define F_MSEC(v)   ((int)((v) & 0x3FF))

/* sdk.SPOT (segment, TIME64, tick) and a scope of two spots */
typedef struct { uint32_t seg; uint64_t time; uint32_t tick; } SPOT;
typedef struct { SPOT b, e; } SCOPE;

/* days since 1970-01-01 of a civil date (H. Hinnant's algorithm) */
static inline int64_t days_from_civil(int64_t y, int m, int d)
{
	y -= m <= 2;
	int64_t era = (y >= 0 ? y : y - 399) / 400, yoe = y - era * 400;
	int64_t doy = (153 * (m + (m > 2 ? -3 : 9)) + 2) / 5 + d - 1;
	return era * 146097 + yoe * 365 + yoe / 4 - yoe / 100 + doy - 719468;
}

/* milliseconds since 1970-01-01 of the parts of a time */
static inline int64_t ms_from_parts(int y, int mo, int d, int h, int mi, int s, int ms)
{
	return days_from_civil(y, mo, d) * MS_PER_DAY + ((h * 60LL + mi) * 60 + s) * 1000 + ms;
}

/* milliseconds since 1970-01-01 of a TIME64 */
static inline int64_t t_ms(uint64_t v)
{
	return ms_from_parts(F_YEAR(v), F_MONTH(v), F_DAY(v), F_HOUR(v), F_MINUTE(v), F_SECOND(v), F_MSEC(v));
}

static inline uint64_t t_pack(int y, int mo, int d, int h, int mi, int s, int ms)
{
	return ((uint64_t)y << 36) | ((uint64_t)mo << 32) | ((uint64_t)d << 27) | ((uint64_t)h << 22)
		| ((uint64_t)mi << 16) | ((uint64_t)s << 10) | (uint64_t)ms;
}

/* the system clock as local time; T_INVALID when it cannot be read */
static inline uint64_t t_now(void)
{
	struct timespec ts;
	struct tm tm;
	if (clock_gettime(CLOCK_REALTIME, &ts) != 0 || !localtime_r(&ts.tv_sec, &tm)) return T_INVALID;
	return t_pack(tm.tm_year + 1900, tm.tm_mon + 1, tm.tm_mday, tm.tm_hour, tm.tm_min, tm.tm_sec, (int)(ts.tv_nsec / 1000000));
}

/* spot order as common_compareSpots: <0 a before b; an unknown segment or tick takes no part */
static inline int sp_cmp(const SPOT *a, const SPOT *b)
{
	if (a->seg != ID_INVALID && b->seg != ID_INVALID && a->seg != b->seg) return a->seg < b->seg ? -1 : 1;
	if (a->time != b->time) return a->time < b->time ? -1 : 1;
	if (a->tick != ID_INVALID && b->tick != ID_INVALID && a->tick != b->tick) return a->tick < b->tick ? -1 : 1;
	return 0;
}

#endif
