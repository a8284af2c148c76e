/*
 * Stand-in for taldetecCommonWin64.dll (the taldetec common library): the three functions that
 * sdk/src/Common.cs declares.
 *
 * SPOT    struct { uint32_t _segmentId; uint64_t _time; uint32_t _tick; } as C# lays out sdk.SPOT
 *         (offsets 0, 8, 16; 24 bytes). _time is the ordered TIME64 value (see foundation.c).
 *         0xFFFFFFFF marks an unknown segment or tick.
 * common_compareSpots(lhs, rhs): orders by segment, then time, then tick, and returns
 *         1 when lhs comes BEFORE rhs, -1 when it comes after, 0 when equal (the sense in which
 *         SPOT.cs reads it: "<" is 1, ">" is -1). An unknown segment or tick on either side takes
 *         no part, so a spot made from a time alone is placed by its time.
 * common_floatB16FromB32 / common_floatB32FromB16: IEEE 754 binary32 <-> binary16 (half), rounding
 *         to nearest even; infinities, NaN (quiet, payload kept where it fits), subnormals and
 *         signed zero are carried over.
 */
#include <stdint.h>
#include <string.h>

#define EXPORT __attribute__((visibility("default")))

typedef struct {
	uint32_t _segmentId;
	uint64_t _time;
	uint32_t _tick;
} SPOT;

#define INVALID_ID 0xFFFFFFFFU

EXPORT int common_compareSpots(SPOT *lhs, SPOT *rhs)
{
	if (lhs->_segmentId != INVALID_ID && rhs->_segmentId != INVALID_ID && lhs->_segmentId != rhs->_segmentId)
		return lhs->_segmentId < rhs->_segmentId ? 1 : -1;
	if (lhs->_time != rhs->_time)
		return lhs->_time < rhs->_time ? 1 : -1;
	if (lhs->_tick != INVALID_ID && rhs->_tick != INVALID_ID && lhs->_tick != rhs->_tick)
		return lhs->_tick < rhs->_tick ? 1 : -1;
	return 0;
}

EXPORT uint16_t common_floatB16FromB32(float value)
{
	uint32_t f;
	memcpy(&f, &value, sizeof f);
	uint16_t sign = (uint16_t)((f >> 16) & 0x8000);
	uint32_t exp = (f >> 23) & 0xFF;
	uint32_t man = f & 0x7FFFFF;

	if (exp == 0xFF)	/* infinity or NaN */
		return sign | 0x7C00 | (man ? (uint16_t)(0x200 | (man >> 13)) : 0);

	int32_t e = (int32_t)exp - 127 + 15;
	if (e >= 0x1F)		/* too large: infinity */
		return sign | 0x7C00;

	if (e <= 0) {		/* subnormal half or zero */
		if (e < -10)
			return sign;
		man |= 0x800000;	/* implicit bit */
		uint32_t shift = (uint32_t)(14 - e);
		uint32_t half = man >> shift;
		uint32_t rem = man & ((1U << shift) - 1);
		uint32_t mid = 1U << (shift - 1);
		if (rem > mid || (rem == mid && (half & 1)))
			half++;
		return sign | (uint16_t)half;
	}

	uint32_t half = ((uint32_t)e << 10) | (man >> 13);
	uint32_t rem = man & 0x1FFF;
	if (rem > 0x1000 || (rem == 0x1000 && (half & 1)))
		half++;		/* a carry into the exponent rounds up to the next binade or to infinity */
	return sign | (uint16_t)half;
}

EXPORT float common_floatB32FromB16(uint16_t value)
{
	uint32_t sign = (uint32_t)(value & 0x8000) << 16;
	uint32_t exp = (value >> 10) & 0x1F;
	uint32_t man = value & 0x3FF;
	uint32_t f;

	if (exp == 0x1F) {
		f = sign | 0x7F800000 | (man << 13);
	} else if (exp == 0) {
		if (man == 0) {
			f = sign;
		} else {	/* subnormal: normalise */
			int e = -1;
			do {
				e++;
				man <<= 1;
			} while ((man & 0x400) == 0);
			f = sign | ((uint32_t)(127 - 15 - e) << 23) | ((man & 0x3FF) << 13);
		}
	} else {
		f = sign | ((exp - 15 + 127) << 23) | (man << 13);
	}

	float r;
	memcpy(&r, &f, sizeof r);
	return r;
}
