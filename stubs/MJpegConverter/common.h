/* Shared part of the stand-ins for the native MJpegConverter.dll and MP4Converter.dll that
 * 002_MJpegConverterCLNs calls: one converter instance, running Debian's ffmpeg / ffprobe as child
 * processes. Built into both libMJpegConverter.so and libMP4Converter.so. */
#ifndef MJ_COMMON_H
#define MJ_COMMON_H

#include <stdint.h>
#include <pthread.h>
#include <sys/types.h>

#define EXPORT __attribute__((visibility("default")))

/* eMJError (MJpegConverterCL.cs) */
#define MJ_S_OK                       0
#define MJERR_INPUTFILE_NOT_FOUND     ((int)0x80041011)
#define MJERR_OUTPUTFILE_OPEN_ERR     ((int)0x80041012)
#define MJERR_WIDTH_ERR               ((int)0x80041014)
#define MJERR_HEIGHT_ERR              ((int)0x80041015)
#define MJERR_VIDEO_STREAM_NOT_FOUND  ((int)0x80041016)
#define MJERR_DISK_SPECE_ERR          ((int)0x8004101C)
#define MJERR_FATAL_ERR               ((int)0x8004101D)
#define MJERR_STREAM_FORMAT_ERR       ((int)0x8004101F)

/* MJpegConverterCL.AVStreamInfo: 14 x 4 bytes, an 8-byte Duration, 2 x 4 bytes = 72 bytes */
typedef struct {
    uint32_t ContainerSupport, NumOfVideoStream, NumOfAudioStream;
    int32_t VideoFormat, AudioFormat;
    uint32_t VideoWidth, VideoHeight, VideoFrameRateNumerator, VideoFrameRateDenominator, VideoProfile;
    uint32_t AudioBitPerSample, AudioSamplesPerSecond, AudioNumOfChannel, FrameworkConnection;
    int64_t Duration;            /* 100 ns units */
    int32_t JpegType, JpegSubSampling;
} AVStreamInfo;
_Static_assert(sizeof(AVStreamInfo) == 72, "AVStreamInfo must be 72 bytes");

typedef struct {
    pthread_mutex_t lock;
    pid_t pid;                   /* running ffmpeg, 0 if none */
    int stop;                    /* StopFunc was called during this conversion */
    int64_t duration, position;  /* 100 ns units */
    char err[256];               /* last error text */
} mj_inst;

char *mj_path(const uint16_t *s);
int mj_probe(const char *path, AVStreamInfo *info);
/* Checks input and output, probes the input, then runs ffmpeg with the codec arguments (NULL
 * terminated) and the forced container fmt; returns S_OK (also after StopFunc) or an eMJError. */
int mj_convert(mj_inst *m, const uint16_t *src, const uint16_t *dst, int maxW, int maxH,
               const char *const *codec, const char *fmt);

#endif
