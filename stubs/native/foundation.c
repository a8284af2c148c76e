/*
 * Stand-in for taldetecFoundationWin64.dll (the taldetec foundation library): every function that
 * 004_sdk/src/Foundation.cs declares, computed for real. Calendar: proleptic Gregorian, plain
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
 *           "Ordered UInt64" (FromOrderedUInt64/ToOrderedUInt64) = _time itself.
 *           "Plain UInt64" (FromUInt64/ToUInt64) = milliseconds since 0001-01-01 00:00:00.000;
 *           UINT64_MAX for an invalid time.
 *   TIME    struct { uint32_t _time; } (4 bytes): seconds since 1970-01-01 00:00:00, so it spans
 *           1970-01-01 .. 2106-02-07 06:28:14. Invalid: 0xFFFFFFFF.
 *   local time  int64_t: seconds since 1970-01-01 00:00:00 (negative before 1970), years 1..9999.
 *           Invalid: INT64_MIN.
 *   TIME_SPAN struct { int32_t _days, _hours, _minutes, _seconds; } (16 bytes). Differences come
 *           back normalised: every part has the sign of the whole and |hours| < 24, |minutes| < 60,
 *           |seconds| < 60; milliseconds are dropped (truncated toward zero). A span added to a
 *           time counts as days*86400 + hours*3600 + minutes*60 + seconds, any signs allowed.
 *           Arithmetic with an invalid time gives an invalid time, or a zero span.
 *   Part getters return -1 for an invalid time (TIME64: only for the sentinel or unpackable
 *   values). compareTaldetecTime64 returns -1, 0 or 1 for lhs before, equal to, after rhs.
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
#define LT_INVALID INT64_MIN

/* days from 0001-01-01 to 1970-01-01 */
#define DAYS_0001_TO_1970 719162LL

/* ---- calendar ---- */

static bool is_leap(int y) { return (y % 4 == 0 && y % 100 != 0) || y % 400 == 0; }

static int days_in_month(int y, int m)
{
	static const int dim[12] = { 31, 28, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31 };
	return (m == 2 && is_leap(y)) ? 29 : dim[m - 1];
}

static void civil_from_days(int64_t z, int *y, int *m, int *d)
{
	z += 719468;
	int64_t era = (z >= 0 ? z : z - 146096) / 146097;
	int64_t doe = z - era * 146097;
	int64_t yoe = (doe - doe / 1460 + doe / 36524 - doe / 146096) / 365;
	int64_t yy = yoe + era * 400;
	int64_t doy = doe - (365 * yoe + yoe / 4 - yoe / 100);
	int64_t mp = (5 * doy + 2) / 153;
	*d = (int)(doy - (153 * mp + 2) / 5 + 1);
	*m = (int)(mp < 10 ? mp + 3 : mp - 9);
	*y = (int)(yy + (*m <= 2));
}

static bool valid_parts(int y, int mo, int d, int h, int mi, int s, int ms)
{
	return y >= 1 && y <= 9999 && mo >= 1 && mo <= 12 && d >= 1 && d <= days_in_month(y, mo)
		&& h >= 0 && h < 24 && mi >= 0 && mi < 60 && s >= 0 && s < 60 && ms >= 0 && ms < 1000;
}

static void parts_from_ms(int64_t t, int *y, int *mo, int *d, int *h, int *mi, int *s, int *ms)
{
	int64_t days = t >= 0 ? t / MS_PER_DAY : -((-t + MS_PER_DAY - 1) / MS_PER_DAY);
	int64_t rem = t - days * MS_PER_DAY;
	civil_from_days(days, y, mo, d);
	*h = (int)(rem / 3600000);
	*mi = (int)(rem / 60000 % 60);
	*s = (int)(rem / 1000 % 60);
	*ms = (int)(rem % 1000);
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

static int64_t seconds_from_span(const TIME_SPAN *p)
{
	return (int64_t)p->_days * 86400 + (int64_t)p->_hours * 3600 + (int64_t)p->_minutes * 60 + p->_seconds;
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

static TIME64 t64_from_ms(int64_t t)
{
	TIME64 r = { T_INVALID };
	int y, mo, d, h, mi, s, ms;
	if (t >= MS_MIN && t < MS_END) {
		parts_from_ms(t, &y, &mo, &d, &h, &mi, &s, &ms);
		r._time = t_pack(y, mo, d, h, mi, s, ms);
	}
	return r;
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

static int64_t lt_from_seconds(int64_t s) { return lt_valid(s) ? s : LT_INVALID; }

static int lt_part(int64_t lt, int part)
{
	int p[7];
	if (!lt_valid(lt))
		return -1;
	parts_from_ms(lt * 1000, &p[0], &p[1], &p[2], &p[3], &p[4], &p[5], &p[6]);
	return p[part];
}

/* ---- TIME (uint32 seconds since 1970) ---- */

static bool t32_valid(uint32_t v) { return v != T32_INVALID; }

static TIME t32_from_seconds(int64_t s)
{
	TIME r = { T32_INVALID };
	if (s >= 0 && s < (int64_t)T32_INVALID)
		r._time = (uint32_t)s;
	return r;
}

static int t32_part(const TIME *it, int part) { return t32_valid(it->_time) ? lt_part((int64_t)it->_time, part) : -1; }

/* ======== exports: TIME ======== */

EXPORT bool foundation_timeToTaldetecTime(int year, int month, int day, int hour, int min, int sec, TIME *it)
{
	TIME r = { T32_INVALID };
	if (valid_parts(year, month, day, hour, min, sec, 0))
		r = t32_from_seconds(ms_from_parts(year, month, day, hour, min, sec, 0) / 1000);
	*it = r;
	return t32_valid(r._time);
}

EXPORT bool foundation_taldetecTimeToTime(TIME *it, int *year, int *month, int *day, int *hour, int *min, int *sec)
{
	int ms;
	if (!t32_valid(it->_time))
		return false;
	parts_from_ms((int64_t)it->_time * 1000, year, month, day, hour, min, sec, &ms);
	return true;
}

EXPORT int foundation_taldetecTimeYear(TIME *it) { return t32_part(it, 0); }
EXPORT int foundation_taldetecTimeMonth(TIME *it) { return t32_part(it, 1); }
EXPORT int foundation_taldetecTimeDay(TIME *it) { return t32_part(it, 2); }
EXPORT int foundation_taldetecTimeHour(TIME *it) { return t32_part(it, 3); }
EXPORT int foundation_taldetecTimeMinute(TIME *it) { return t32_part(it, 4); }
EXPORT int foundation_taldetecTimeSecond(TIME *it) { return t32_part(it, 5); }

EXPORT TIME foundation_getInvalidTaldetecTime(void)
{
	TIME r = { T32_INVALID };
	return r;
}

EXPORT bool foundation_isValidTaldetecTime(TIME *time) { return t32_valid(time->_time); }

EXPORT TIME_SPAN foundation_subTaldetecTime(TIME *lhs, TIME *rhs)
{
	if (!t32_valid(lhs->_time) || !t32_valid(rhs->_time))
		return ZERO_SPAN;
	return span_from_seconds((int64_t)lhs->_time - (int64_t)rhs->_time);
}

EXPORT TIME foundation_addTimeSpanToTaldetecTime(TIME *lhs, TIME_SPAN *rhs)
{
	if (!t32_valid(lhs->_time))
		return foundation_getInvalidTaldetecTime();
	return t32_from_seconds((int64_t)lhs->_time + seconds_from_span(rhs));
}

EXPORT TIME foundation_subTimeSpanToTaldetecTime(TIME *lhs, TIME_SPAN *rhs)
{
	if (!t32_valid(lhs->_time))
		return foundation_getInvalidTaldetecTime();
	return t32_from_seconds((int64_t)lhs->_time - seconds_from_span(rhs));
}

/* ======== exports: local time ======== */

EXPORT bool foundation_timeToLocalTime(int year, int month, int day, int hour, int min, int sec, int64_t *lt)
{
	if (!valid_parts(year, month, day, hour, min, sec, 0)) {
		*lt = LT_INVALID;
		return false;
	}
	*lt = ms_from_parts(year, month, day, hour, min, sec, 0) / 1000;
	return true;
}

EXPORT bool foundation_localTimeToTime(int64_t lt, int *year, int *month, int *day, int *hour, int *min, int *sec)
{
	int ms;
	if (!lt_valid(lt))
		return false;
	parts_from_ms(lt * 1000, year, month, day, hour, min, sec, &ms);
	return true;
}

EXPORT int foundation_localTimeYear(int64_t lt) { return lt_part(lt, 0); }
EXPORT int foundation_localTimeMonth(int64_t lt) { return lt_part(lt, 1); }
EXPORT int foundation_localTimeDay(int64_t lt) { return lt_part(lt, 2); }
EXPORT int foundation_localTimeHour(int64_t lt) { return lt_part(lt, 3); }
EXPORT int foundation_localTimeMinute(int64_t lt) { return lt_part(lt, 4); }
EXPORT int foundation_localTimeSecond(int64_t lt) { return lt_part(lt, 5); }

EXPORT int64_t foundation_getInvalidLocalTime(void) { return LT_INVALID; }

EXPORT bool foundation_isValidLocalTime(int64_t lt) { return lt_valid(lt); }

EXPORT TIME_SPAN foundation_subLocalTime(int64_t lhs, int64_t rhs)
{
	if (!lt_valid(lhs) || !lt_valid(rhs))
		return ZERO_SPAN;
	return span_from_seconds(lhs - rhs);
}

EXPORT int64_t foundation_addTimeSpanToLocalTime(int64_t lhs, TIME_SPAN *rhs)
{
	return lt_valid(lhs) ? lt_from_seconds(lhs + seconds_from_span(rhs)) : LT_INVALID;
}

EXPORT int64_t foundation_subTimeSpanToLocalTime(int64_t lhs, TIME_SPAN *rhs)
{
	return lt_valid(lhs) ? lt_from_seconds(lhs - seconds_from_span(rhs)) : LT_INVALID;
}

/* ======== exports: tick ======== */

EXPORT uint32_t foundation_diffTick(uint32_t priorTick, uint32_t tick)
{
	return tick - priorTick;
}

/* ======== exports: TIME64 ======== */

EXPORT bool foundation_taldetecTime64FromUInt64(uint64_t value, TIME64 *param)
{
	TIME64 r = { T_INVALID };
	if (value < (uint64_t)(MS_END - MS_MIN))
		r = t64_from_ms((int64_t)value + MS_MIN);
	*param = r;
	return t64_valid(r._time);
}

EXPORT bool foundation_taldetecTime64FromOrderedUInt64(uint64_t value, TIME64 *param)
{
	param->_time = value;
	return t64_valid(value);
}

EXPORT uint64_t foundation_taldetecTime64ToOrderedUInt64(TIME64 *param) { return param->_time; }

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

EXPORT bool foundation_taldetecTime64ToTime(TIME64 *it, int *year, int *month, int *day, int *hour, int *minute, int *second, int *milliSecond)
{
	uint64_t v = it->_time;
	if (!t64_valid(v))
		return false;
	*year = F_YEAR(v);
	*month = F_MONTH(v);
	*day = F_DAY(v);
	*hour = F_HOUR(v);
	*minute = F_MINUTE(v);
	*second = F_SECOND(v);
	*milliSecond = F_MSEC(v);
	return true;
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

EXPORT TIME64 foundation_addTimeSpanToTaldetecTime64(TIME64 *lhs, TIME_SPAN *rhs)
{
	if (!t64_valid(lhs->_time))
		return foundation_getInvalidTaldetecTime64();
	return t64_from_ms(t_ms(lhs->_time) + seconds_from_span(rhs) * 1000);
}

EXPORT TIME64 foundation_subTimeSpanToTaldetecTime64(TIME64 *lhs, TIME_SPAN *rhs)
{
	if (!t64_valid(lhs->_time))
		return foundation_getInvalidTaldetecTime64();
	return t64_from_ms(t_ms(lhs->_time) - seconds_from_span(rhs) * 1000);
}

EXPORT uint64_t foundation_taldetecTime64ToUInt64(TIME64 *it)
{
	return t64_valid(it->_time) ? (uint64_t)(t_ms(it->_time) - MS_MIN) : T_INVALID;
}

EXPORT int foundation_compareTaldetecTime64(TIME64 *lhs, TIME64 *rhs)
{
	return lhs->_time < rhs->_time ? -1 : lhs->_time > rhs->_time ? 1 : 0;
}
