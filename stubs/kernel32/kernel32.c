/*
 * Stand-in for Windows' kernel32.dll, built as libkernel32.so for Mono off Windows. It holds only
 * LCMapString as Language's Util calls it: GBK bytes are converted between simplified and
 * traditional Chinese by OpenCC and written back as GBK.
 */
#include <iconv.h>
#include <opencc.h>
#include <stdlib.h>
#include <string.h>

#define LCMAP_TRADITIONAL_CHINESE 0x04000000

/* Converts srcLength bytes of src from one encoding to another into dest; returns the bytes written. */
static size_t Recode(const char *to, const char *from, char *src, size_t srcLength, char *dest, size_t destSize)
{
	char *in = src, *out = dest;
	size_t inLeft = srcLength, outLeft = destSize;
	iconv_t cd = iconv_open(to, from);
	iconv(cd, &in, &inLeft, &out, &outLeft);
	iconv_close(cd);
	return out - dest;
}

int LCMapString(int Locale, int dwMapFlags, char *lpSrcStr, int cchSrc, char *lpDestStr, int cchDest)
{
	/* -1 means the source ends at its NUL, which is mapped and counted too. */
	int withNul = cchSrc < 0;
	size_t srcLength = withNul ? strlen(lpSrcStr) : (size_t)cchSrc;
	size_t utf8Size = srcLength * 2 + 1;
	char *utf8 = calloc(utf8Size, 1);
	Recode("UTF-8", "GBK", lpSrcStr, srcLength, utf8, utf8Size - 1);

	opencc_t od = opencc_open(dwMapFlags & LCMAP_TRADITIONAL_CHINESE ? "s2t.json" : "t2s.json");
	if(od == (opencc_t)-1)
	{
		free(utf8);
		return 0;
	}
	char *converted = opencc_convert_utf8(od, utf8, (size_t)-1);
	opencc_close(od);
	free(utf8);
	if(converted == NULL)
		return 0;

	/* A result that does not fit in cchDest fails with 0 and leaves lpDestStr untouched. */
	size_t convertedLength = strlen(converted);
	char *gbk = calloc(convertedLength + 1, 1);
	int length = (int)Recode("GBK", "UTF-8", converted, convertedLength, gbk, convertedLength) + withNul;
	opencc_convert_utf8_free(converted);

	if(length > cchDest)
		length = 0;
	else
		memcpy(lpDestStr, gbk, length);
	free(gbk);
	return length;
}
