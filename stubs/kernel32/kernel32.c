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

int LCMapString(int Locale, int dwMapFlags, char *lpSrcStr, int cchSrc, char *lpDestStr, int cchDest)
{
	/* -1 means "up to a NUL", but the caller's buffer need not hold one. */
	size_t srcLength = cchSrc < 0 ? strnlen(lpSrcStr, cchDest) : (size_t)cchSrc;
	size_t utf8Size = srcLength * 2 + 1;
	char *utf8 = calloc(utf8Size, 1);
	char *in = lpSrcStr, *out = utf8;
	size_t inLeft = srcLength, outLeft = utf8Size - 1;

	iconv_t toUtf8 = iconv_open("UTF-8", "GBK");
	iconv(toUtf8, &in, &inLeft, &out, &outLeft);
	iconv_close(toUtf8);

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

	in = converted;
	inLeft = strlen(converted);
	out = lpDestStr;
	outLeft = cchDest;
	iconv_t toGbk = iconv_open("GBK", "UTF-8");
	iconv(toGbk, &in, &inLeft, &out, &outLeft);
	iconv_close(toGbk);
	opencc_convert_utf8_free(converted);

	return cchDest - (int)outLeft;
}
