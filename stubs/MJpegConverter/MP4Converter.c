/* Stand-in for the native MP4Converter.dll that MP4ConverterCL (002_MJpegConverterCLNs) calls:
 * converts a movie to H.264 + AAC in MP4 through Debian's ffmpeg and gives the last error text.
 * Built with common.c into libMP4Converter.so. */
#include "common.h"
#include <stdio.h>

/* MP4ConverterCL.MP4Param: eleven 4-byte fields */
typedef struct {
    uint32_t VideoMaxWidth, VideoMaxHeight;
    int32_t VideoEncodeMode, AudioEncodeMode;   /* AudioEncodeMode: bytes per second */
    uint32_t VideoQualityParam;                 /* video bit rate in bit/s */
    uint32_t VideoQualityParam2, UseWin8Extension, UseCABAC, BPictureCount, Complexity, DebugLog;
} MP4Param;

EXPORT int ConvertFunc(void *h, const uint16_t *src, const uint16_t *dst, const MP4Param *p)
{
    char vb[16], ab[16];
    if (!p)
        return MJERR_FATAL_ERR;
    snprintf(vb, sizeof vb, "%u", p->VideoQualityParam);
    snprintf(ab, sizeof ab, "%u", (unsigned)p->AudioEncodeMode * 8);
    const char *codec[] = {"-c:v", "libx264", "-pix_fmt", "yuv420p", "-b:v", vb, "-c:a", "aac", "-b:a", ab, NULL};
    return mj_convert(h, src, dst, (int)p->VideoMaxWidth, (int)p->VideoMaxHeight, codec, "mp4");
}

/* The last error text as UTF-16 into buf of len characters. */
EXPORT int GetErrorMessageFunc(void *h, uint16_t *buf, uint32_t len)
{
    mj_inst *m = h;
    const unsigned char *p;
    uint32_t n = 0, c;
    int k;
    if (!m || !buf || !len)
        return MJERR_FATAL_ERR;
    pthread_mutex_lock(&m->lock);
    for (p = (const unsigned char *)m->err; *p && n + 2 < len;) {
        c = *p++;
        k = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        if (k)
            c &= 0x3F >> k;
        while (k-- > 0 && (*p & 0xC0) == 0x80)
            c = c << 6 | (*p++ & 0x3F);
        if (c >= 0x10000) {
            c -= 0x10000;
            buf[n++] = 0xD800 | c >> 10;
            buf[n++] = 0xDC00 | (c & 0x3FF);
        } else {
            buf[n++] = c;
        }
    }
    buf[n] = 0;
    pthread_mutex_unlock(&m->lock);
    return MJ_S_OK;
}
