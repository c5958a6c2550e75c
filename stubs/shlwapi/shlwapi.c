/*
 * Stand-in for the one function of Windows' shlwapi.dll that DirectoryLister (010) calls:
 * StrCmpLogicalW, the "natural" order of file names, in which runs of digits compare by their
 * numeric value and other characters compare without regard to case. Built as libshlwapi.so
 * beside Strings.dll; Strings.dll.config maps shlwapi.dll to it under Mono.
 */
#include <stdint.h>

static int is_digit(uint16_t c) { return c >= '0' && c <= '9'; }

static uint16_t lower(uint16_t c) { return (c >= 'A' && c <= 'Z') ? c + ('a' - 'A') : c; }

int StrCmpLogicalW(const uint16_t *a, const uint16_t *b)
{
	while (*a && *b) {
		if (is_digit(*a) && is_digit(*b)) {
			const uint16_t *ea = a, *eb = b;
			while (*a == '0') a++;
			while (*b == '0') b++;
			for (ea = a; is_digit(*ea); ea++) ;
			for (eb = b; is_digit(*eb); eb++) ;
			if (ea - a != eb - b)
				return ea - a < eb - b ? -1 : 1;
			for (; a < ea; a++, b++)
				if (*a != *b)
					return *a < *b ? -1 : 1;
			a = ea;
			b = eb;
		} else {
			if (lower(*a) != lower(*b))
				return lower(*a) < lower(*b) ? -1 : 1;
			a++;
			b++;
		}
	}
	return *a ? 1 : (*b ? -1 : 0);
}
