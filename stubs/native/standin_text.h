/*
 * UTF-16 strings (the C# side's LPTStr / uint16_t text) for the stand-ins that include it. Each
 * stand-in is built alone (build.sh), so everything here is static inline.
 */
#ifndef STANDIN_TEXT_H
#define STANDIN_TEXT_H

#include <stdbool.h>
#include <stdint.h>
#include <stdlib.h>

static inline size_t u16len(const uint16_t *s) { size_t n = 0; while (s && s[n]) n++; return n; }

static inline bool u16eq(const uint16_t *a, const uint16_t *b)
{
	if (!a || !b) return a == b;
	while (*a && *a == *b) { a++; b++; }
	return *a == *b;
}

/* UTF-16 to UTF-8 (malloc'ed; NULL for NULL) */
static inline char *u16to8(const uint16_t *s)
{
	if (!s) return NULL;
	size_t n = u16len(s);
	char *o = malloc(n * 3 + 1), *q = o;
	for (size_t i = 0; i < n; i++) {
		uint32_t c = s[i];
		if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
			c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
		if (c < 0x80) *q++ = (char)c;
		else if (c < 0x800) { *q++ = (char)(0xC0 | c >> 6); *q++ = (char)(0x80 | (c & 0x3F)); }
		else if (c < 0x10000) { *q++ = (char)(0xE0 | c >> 12); *q++ = (char)(0x80 | ((c >> 6) & 0x3F)); *q++ = (char)(0x80 | (c & 0x3F)); }
		else { *q++ = (char)(0xF0 | c >> 18); *q++ = (char)(0x80 | ((c >> 12) & 0x3F)); *q++ = (char)(0x80 | ((c >> 6) & 0x3F)); *q++ = (char)(0x80 | (c & 0x3F)); }
	}
	*q = 0;
	return o;
}

#endif
