/*
 * Stand-in for taldetecFoundationWin64.dll (the taldetec foundation library): the functions of
 * sdk/src/Foundation.cs that the C# code calls, computed for real. Calendar: proleptic Gregorian, plain
 * calendar arithmetic with no time zone and no daylight saving (a "local" time is taken as is).
 *
 * Encodings
 *   TIME64  struct { uint64_t _time; } (8 bytes). _time is the ORDERED encoding, fields packed from
 *           the most significant end, so a later time is always a larger value:
 *             bits 49..36 year (14 bits)   bits 35..32 month (4)   bits 31..27 day (5)
 *             bits 26..22 hour (5)         bits 21..16 minute (6)  bits 15..10 second (6)
 *             bits  9..0  millisecond (10) bits 63..50 zero
 *           Invalid: all bits set (0xFFFFFFFFFFFFFFFF), which sorts after every time.
 *           Valid: year 1..9999, month 1..12, day 1..days of month, hour < 24, minute < 60,
 *           second < 60, millisecond < 1000. Parts that fit their bits but make no calendar time
 *           (e.g. year/month/day 0) are still packed by timeToTaldetecTime64 (which then returns
 *           false) and read back by the part getters; negative or oversized parts give Invalid.
 *   TIME    struct { uint32_t _time; } (4 bytes): seconds since 1970-01-01 00:00:00. Invalid:
 *           0xFFFFFFFF.
 *   local time  int64_t: seconds since 1970-01-01 00:00:00 (negative before 1970), years 1..9999.
 *           Invalid: INT64_MIN.
 *   TIME_SPAN struct { int32_t _days, _hours, _minutes, _seconds; } (16 bytes). Differences come
 *           back normalised: every part has the sign of the whole and |hours| < 24, |minutes| < 60,
 *           |seconds| < 60; milliseconds are dropped (truncated toward zero). A difference with
 *           an invalid time gives a zero span.
 *   TIME64 part getters return -1 only for the sentinel or unpackable values.
 *   diffTick(priorTick, tick) = tick - priorTick modulo 2^32 (the ticks elapsed from priorTick).
 */
#include <stdbool.h>
#include <stdint.h>

#include "standin_time.h"

#define EXPORT __attribute__((visibility("default")))

typedef struct { uint32_t _time; } TIME;
typedef struct { uint64_t _time; } TIME64;
typedef struct { int32_t _days, _hours, _minutes, _seconds; } TIME_SPAN;

#define T32_INVALID 0xFFFFFFFFU

/* days from 0001-01-01 to 1970-01-01 */
#define DAYS_0001_TO_1970 719162LL

/* ---- calendar ---- */

static bool is_leap(int y) { return (y % 4 == 0 && y % 100 != 0) || y % 400 == 0; }

static int days_in_month(int y, int m)
{
	static const int dim[12] = { 31, 28, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31 };
	return (m == 2 && is_leap(y)) ? 29 : dim[m - 1];
}

static bool valid_parts(int y, int mo, int d, int h, int mi, int s, int ms)
{
	return y >= 1 && y <= 9999 && mo >= 1 && mo <= 12 && d >= 1 && d <= days_in_month(y, mo)
		&& h >= 0 && h < 24 && mi >= 0 && mi < 60 && s >= 0 && s < 60 && ms >= 0 && ms < 1000;
}

/* first and one-past-last millisecond (since 1970) of years 1..9999 */
#define MS_MIN (-DAYS_0001_TO_1970 * MS_PER_DAY)
#define MS_END (days_from_civil(10000, 1, 1) * MS_PER_DAY)

/* ---- spans ---- */

static TIME_SPAN span_from_seconds(int64_t s)
{
	TIME_SPAN r;
	r._days = (int32_t)(s / 86400);
	s %= 86400;
	r._hours = (int32_t)(s / 3600);
	s %= 3600;
	r._minutes = (int32_t)(s / 60);
	r._seconds = (int32_t)(s % 60);
	return r;
}

static const TIME_SPAN ZERO_SPAN = { 0, 0, 0, 0 };

/* ---- TIME64 packing ---- */

static bool packable(int y, int mo, int d, int h, int mi, int s, int ms)
{
	return y >= 0 && y <= 0x3FFF && mo >= 0 && mo <= 0xF && d >= 0 && d <= 0x1F && h >= 0 && h <= 0x1F
		&& mi >= 0 && mi <= 0x3F && s >= 0 && s <= 0x3F && ms >= 0 && ms <= 0x3FF;
}

static bool t64_packed(uint64_t v) { return (v >> 50) == 0; }

static bool t64_valid(uint64_t v)
{
	return t64_packed(v) && valid_parts(F_YEAR(v), F_MONTH(v), F_DAY(v), F_HOUR(v), F_MINUTE(v), F_SECOND(v), F_MSEC(v));
}

static int t64_part(const TIME64 *it, int part)
{
	uint64_t v = it->_time;
	if (!t64_packed(v))
		return -1;
	switch (part) {
	case 0: return F_YEAR(v);
	case 1: return F_MONTH(v);
	case 2: return F_DAY(v);
	case 3: return F_HOUR(v);
	case 4: return F_MINUTE(v);
	case 5: return F_SECOND(v);
	default: return F_MSEC(v);
	}
}

/* ---- local time (int64 seconds since 1970) ---- */

static bool lt_valid(int64_t lt) { return lt >= MS_MIN / 1000 && lt < MS_END / 1000; }

/* ---- TIME (uint32 seconds since 1970) ---- */

static bool t32_valid(uint32_t v) { return v != T32_INVALID; }

/* ======== exports: TIME ======== */

EXPORT bool foundation_isValidTaldetecTime(TIME *time) { return t32_valid(time->_time); }

/* ======== exports: local time ======== */

EXPORT bool foundation_isValidLocalTime(int64_t lt) { return lt_valid(lt); }

/* ======== exports: tick ======== */

EXPORT uint32_t foundation_diffTick(uint32_t priorTick, uint32_t tick)
{
	return tick - priorTick;
}

/* ======== exports: TIME64 ======== */

EXPORT TIME64 foundation_getInvalidTaldetecTime64(void)
{
	TIME64 r = { T_INVALID };
	return r;
}

EXPORT bool foundation_timeToTaldetecTime64(int year, int month, int day, int hour, int minute, int second, int milliSecond, TIME64 *it)
{
	if (!packable(year, month, day, hour, minute, second, milliSecond)) {
		it->_time = T_INVALID;
		return false;
	}
	it->_time = t_pack(year, month, day, hour, minute, second, milliSecond);
	return t64_valid(it->_time);
}

EXPORT int foundation_taldetecTime64Year(TIME64 *it) { return t64_part(it, 0); }
EXPORT int foundation_taldetecTime64Month(TIME64 *it) { return t64_part(it, 1); }
EXPORT int foundation_taldetecTime64Day(TIME64 *it) { return t64_part(it, 2); }
EXPORT int foundation_taldetecTime64Hour(TIME64 *it) { return t64_part(it, 3); }
EXPORT int foundation_taldetecTime64Minute(TIME64 *it) { return t64_part(it, 4); }
EXPORT int foundation_taldetecTime64Second(TIME64 *it) { return t64_part(it, 5); }
EXPORT int foundation_taldetecTime64MilliSecond(TIME64 *it) { return t64_part(it, 6); }

EXPORT bool foundation_taldetecTime64IsValid(TIME64 *time) { return t64_valid(time->_time); }

EXPORT TIME_SPAN foundation_subTaldetecTime64(TIME64 *lhs, TIME64 *rhs)
{
	if (!t64_valid(lhs->_time) || !t64_valid(rhs->_time))
		return ZERO_SPAN;
	return span_from_seconds((t_ms(lhs->_time) - t_ms(rhs->_time)) / 1000);
}
