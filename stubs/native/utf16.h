/* UTF-16 (the managed side's LPWStr; C's wchar_t is 4 bytes on Linux) and UTF-8 conversions shared by the
 * native replacements in this folder. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef uint16_t wchar16;

/* UTF-16 in, fresh UTF-8 out; NULL gives "". */
static char *toUtf8(const wchar16 *ws)
{
    size_t nLen = 0;
    while (ws != NULL && ws[nLen] != 0)
        nLen++;
    char *s = malloc(nLen * 3 + 1);
    char *p = s;
    for (size_t i = 0; i < nLen; i++)
    {
        uint32_t c = ws[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < nLen && ws[i + 1] >= 0xDC00 && ws[i + 1] < 0xE000)
        {
            c = 0x10000 + ((c - 0xD800) << 10) + (ws[i + 1] - 0xDC00);
            i++;
        }
        if (c < 0x80)
            *p++ = (char)c;
        else if (c < 0x800)
        {
            *p++ = (char)(0xC0 | (c >> 6));
            *p++ = (char)(0x80 | (c & 0x3F));
        }
        else if (c < 0x10000)
        {
            *p++ = (char)(0xE0 | (c >> 12));
            *p++ = (char)(0x80 | ((c >> 6) & 0x3F));
            *p++ = (char)(0x80 | (c & 0x3F));
        }
        else
        {
            *p++ = (char)(0xF0 | (c >> 18));
            *p++ = (char)(0x80 | ((c >> 12) & 0x3F));
            *p++ = (char)(0x80 | ((c >> 6) & 0x3F));
            *p++ = (char)(0x80 | (c & 0x3F));
        }
    }
    *p = 0;
    return s;
}

/* UTF-8 in, fresh UTF-16 out, freed by the library's free call. */
static wchar16 *toWide(const char *s)
{
    const unsigned char *p = (const unsigned char *)(s != NULL ? s : "");
    wchar16 *ws = malloc((strlen((const char *)p) + 1) * sizeof(wchar16));
    wchar16 *q = ws;
    while (*p)
    {
        uint32_t c = *p++;
        int nMore = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        if (nMore > 0)
            c &= 0x3F >> nMore;
        for (; nMore > 0 && (*p & 0xC0) == 0x80; nMore--)
            c = (c << 6) | (*p++ & 0x3F);
        if (c >= 0x10000)
        {
            *q++ = (wchar16)(0xD800 + ((c - 0x10000) >> 10));
            *q++ = (wchar16)(0xDC00 + ((c - 0x10000) & 0x3FF));
        }
        else
            *q++ = (wchar16)c;
    }
    *q = 0;
    return ws;
}
