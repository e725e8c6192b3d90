/* Stand-in for the native MJpegConverter.dll that MJpegConverterCL (002_MJpegConverterCLNs)
 * calls: converts a movie to an AVI with MJPEG video and PCM audio through Debian's ffmpeg, and
 * reads a file's stream information through ffprobe. Built with common.c into
 * libMJpegConverter.so. */
#include "common.h"
#include <stdio.h>
#include <stdlib.h>

static int convert(void *h, const uint16_t *src, const uint16_t *dst, int quality, int maxW, int maxH)
{
    char q[8];
    /* quality 50-100, a larger number a better picture (the callers pass 90 high, 80 standard,
     * 60 low), onto ffmpeg's -q:v where 2 is the best */
    quality = quality < 50 ? 50 : quality > 100 ? 100 : quality;
    snprintf(q, sizeof q, "%d", 2 + (100 - quality) * 2 / 5);
    const char *codec[] = {"-c:v", "mjpeg", "-pix_fmt", "yuvj420p", "-q:v", q, "-c:a", "pcm_s16le", NULL};
    return mj_convert(h, src, dst, maxW, maxH, codec, "avi");
}

EXPORT int ConvertFunc(void *h, const uint16_t *src, const uint16_t *dst, int quality, int maxW, int maxH)
{
    return convert(h, src, dst, quality, maxW, maxH);
}

EXPORT int ConvertByMediaFoundationFunc(void *h, const uint16_t *src, const uint16_t *dst, int quality, int maxW, int maxH)
{
    return convert(h, src, dst, quality, maxW, maxH);
}

EXPORT int ConvertByDirectShowFunc(void *h, const uint16_t *src, const uint16_t *dst, int quality, int maxW, int maxH)
{
    return convert(h, src, dst, quality, maxW, maxH);
}

EXPORT int GetAVStreamInfoFunc(void *h, const uint16_t *src, AVStreamInfo *info)
{
    char *path = mj_path(src);
    int rc = info ? mj_probe(path, info) : MJERR_FATAL_ERR;
    (void)h;
    free(path);
    return rc;
}
