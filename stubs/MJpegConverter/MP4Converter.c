/* Stand-in for the native MP4Converter.dll that MP4ConverterCL (002_MJpegConverterCLNs) calls:
 * converts a movie to H.264 + AAC in MP4 through Debian's ffmpeg. Built with common.c into
 * libMP4Converter.so. */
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
