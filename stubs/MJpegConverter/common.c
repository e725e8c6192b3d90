/* Shared part of the stand-ins for the native MJpegConverter.dll and MP4Converter.dll that
 * 002_MJpegConverterCLNs calls: the instance, progress and stop exports, reading stream
 * information with Debian's ffprobe and converting with Debian's ffmpeg (keeping its first error line). */
#define _GNU_SOURCE
#include "common.h"
#include <errno.h>
#include <fcntl.h>
#include <signal.h>
#include <spawn.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <sys/wait.h>
#include <unistd.h>

extern char **environ;

/* A UTF-16 path from the wrapper as UTF-8, Windows separators made '/'; free() it. */
char *mj_path(const uint16_t *s)
{
    size_t n = 0, i;
    char *o, *p;
    if (!s)
        return NULL;
    while (s[n])
        n++;
    p = o = malloc(n * 3 + 1);
    for (i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c == '\\')
            c = '/';
        if (c < 0x80) {
            *p++ = c;
        } else if (c < 0x800) {
            *p++ = 0xC0 | c >> 6; *p++ = 0x80 | (c & 0x3F);
        } else if (c < 0x10000) {
            *p++ = 0xE0 | c >> 12; *p++ = 0x80 | (c >> 6 & 0x3F); *p++ = 0x80 | (c & 0x3F);
        } else {
            *p++ = 0xF0 | c >> 18; *p++ = 0x80 | (c >> 12 & 0x3F);
            *p++ = 0x80 | (c >> 6 & 0x3F); *p++ = 0x80 | (c & 0x3F);
        }
    }
    *p = 0;
    return o;
}

/* Runs argv with stdout and stderr on one pipe, handing each line to on_line. The child's pid is
 * kept in m for StopFunc; nothing starts once m->stop is set. Returns the exit status, -1 if the
 * child did not start or was killed. */
static int run_child(mj_inst *m, char *const argv[], void (*on_line)(void *, char *), void *ctx)
{
    int fd[2], st = -1, bad;
    posix_spawn_file_actions_t fa;
    pid_t pid;
    char buf[4096], *s, *nl;
    size_t len = 0;
    ssize_t r;
    siginfo_t si;

    if (pipe2(fd, O_CLOEXEC))
        return -1;
    posix_spawn_file_actions_init(&fa);
    posix_spawn_file_actions_addopen(&fa, 0, "/dev/null", O_RDONLY, 0);
    posix_spawn_file_actions_adddup2(&fa, fd[1], 1);
    posix_spawn_file_actions_adddup2(&fa, fd[1], 2);
    pthread_mutex_lock(&m->lock);
    bad = m->stop || posix_spawnp(&pid, argv[0], &fa, NULL, argv, environ);
    if (!bad)
        m->pid = pid;
    pthread_mutex_unlock(&m->lock);
    posix_spawn_file_actions_destroy(&fa);
    close(fd[1]);
    if (!bad) {
        while ((r = read(fd[0], buf + len, sizeof buf - 1 - len)) != 0) {
            if (r < 0) {
                if (errno == EINTR)
                    continue;
                break;
            }
            len += r;
            buf[len] = 0;
            for (s = buf; (nl = strchr(s, '\n')); s = nl + 1) {
                *nl = 0;
                on_line(ctx, s);
            }
            len -= s - buf;
            memmove(buf, s, len);
            if (len == sizeof buf - 1)
                len = 0;
        }
        /* Forget the pid before reaping it, so StopFunc never signals a reused pid. */
        while (waitid(P_PID, pid, &si, WEXITED | WNOWAIT) && errno == EINTR)
            ;
        pthread_mutex_lock(&m->lock);
        m->pid = 0;
        pthread_mutex_unlock(&m->lock);
        while (waitpid(pid, &st, 0) < 0 && errno == EINTR)
            ;
        st = WIFEXITED(st) ? WEXITSTATUS(st) : -1;
    }
    close(fd[0]);
    return st;
}

typedef struct { const char *prefix; int value; } name_value;

/* eVideoFormat / eAudioFormat values (MJpegConverterCL.cs) of ffmpeg's codec names */
static const name_value video_formats[] = {
    {"h264", 50}, {"mjpeg", 51}, {"hevc", 53}, {"h263", 55}, {"msmpeg4v3", 32}, {"mpeg4", 35},
    {"wmv1", 36}, {"wmv2", 37}, {"wmv3", 38}, {"vc1", 39}, {"mpeg1video", 42}, {"dvvideo", 44}, {0, 0}};
static const name_value audio_formats[] = {
    {"pcm_f", 2}, {"pcm_", 1}, {"dts", 3}, {"ac3", 4}, {"wmav2", 6}, {"wmapro", 7}, {"wmalossless", 8},
    {"mp3", 11}, {"mp2", 12}, {"mp1", 12}, {"aac", 13}, {"amr_nb", 15}, {"amr_wb", 16}, {0, 0}};
/* H.264 profile_idc of ffprobe's profile names; "High" comes after the longer High names */
static const name_value h264_profiles[] = {
    {"Constrained Baseline", 66}, {"Baseline", 66}, {"Main", 77}, {"Extended", 88}, {"High 10", 110},
    {"High 4:2:2", 122}, {"High 4:4:4", 244}, {"CAVLC 4:4:4", 44}, {"Multiview High", 118},
    {"Stereo High", 128}, {"Constrained High", 100}, {"Progressive High", 100}, {"High", 100}, {0, 0}};
/* eJpegType of ffmpeg's MJPEG profile names */
static const name_value jpeg_types[] = {
    {"Baseline", 1}, {"Sequential", 2}, {"Progressive", 3}, {"Lossless", 4}, {0, 0}};

static int lookup(const name_value *t, const char *s)
{
    for (; t->prefix; t++)
        if (!strncmp(s, t->prefix, strlen(t->prefix)))
            return t->value;
    return 0;
}

/* The value of "|key=" in one line of ffprobe's compact output, "" if absent. */
static const char *field(const char *line, const char *key, char out[64])
{
    char pat[40];
    const char *p;
    size_t n;
    snprintf(pat, sizeof pat, "|%s=", key);
    out[0] = 0;
    if ((p = strstr(line, pat))) {
        p += strlen(pat);
        n = strcspn(p, "|");
        n = n > 63 ? 63 : n;
        memcpy(out, p, n);
        out[n] = 0;
    }
    return out;
}

static void on_probe(void *ctx, char *line)
{
    AVStreamInfo *in = ctx;
    char name[64], type[64], v[64];
    unsigned a = 0, b = 0;

    if (!strncmp(line, "format|", 7)) {
        in->ContainerSupport = *field(line, "format_name", v) != 0;
        in->Duration = (int64_t)(atof(field(line, "duration", v)) * 1e7);
        return;
    }
    if (strncmp(line, "stream|", 7))
        return;
    field(line, "codec_name", name);
    field(line, "codec_type", type);
    if (!strcmp(type, "video") && in->NumOfVideoStream++ == 0) {
        in->VideoFormat = lookup(video_formats, name);
        in->VideoWidth = atoi(field(line, "width", v));
        in->VideoHeight = atoi(field(line, "height", v));
        sscanf(field(line, "avg_frame_rate", v), "%u/%u", &a, &b);
        if (!a || !b)
            sscanf(field(line, "r_frame_rate", v), "%u/%u", &a, &b);
        in->VideoFrameRateNumerator = b ? a : 0;
        in->VideoFrameRateDenominator = b ? b : 1;
        field(line, "profile", v);
        if (in->VideoFormat == 50)
            in->VideoProfile = lookup(h264_profiles, v);
        if (in->VideoFormat == 51) {
            in->JpegType = lookup(jpeg_types, v);
            field(line, "pix_fmt", v);
            in->JpegSubSampling = strstr(v, "444") ? 1 : strstr(v, "422") ? 2 : strstr(v, "420") ? 3 : strstr(v, "411") ? 4 : 0;
        }
        in->FrameworkConnection = *name != 0;
    } else if (!strcmp(type, "audio") && in->NumOfAudioStream++ == 0) {
        in->AudioFormat = lookup(audio_formats, name);
        in->AudioSamplesPerSecond = atoi(field(line, "sample_rate", v));
        in->AudioNumOfChannel = atoi(field(line, "channels", v));
        a = atoi(field(line, "bits_per_sample", v));
        in->AudioBitPerSample = (in->AudioFormat == 1 || in->AudioFormat == 2) && a ? a : 16;
    }
}

/* Stream information of a file through ffprobe: S_OK, MJERR_INPUTFILE_NOT_FOUND, or
 * MJERR_STREAM_FORMAT_ERR when ffprobe cannot read it. */
int mj_probe(const char *path, AVStreamInfo *info)
{
    mj_inst probe = {PTHREAD_MUTEX_INITIALIZER};
    struct stat sb;
    char *in = NULL;
    int st;

    memset(info, 0, sizeof *info);
    if (!path || stat(path, &sb) || !S_ISREG(sb.st_mode))
        return MJERR_INPUTFILE_NOT_FOUND;
    if (asprintf(&in, "file:%s", path) < 0)
        return MJERR_FATAL_ERR;
    char *argv[] = {"ffprobe", "-v", "error", "-of", "compact", "-show_entries",
        "format=format_name,duration:stream=codec_type,codec_name,profile,width,height,pix_fmt,"
        "avg_frame_rate,r_frame_rate,sample_rate,channels,bits_per_sample", in, NULL};
    st = run_child(&probe, argv, on_probe, info);
    free(in);
    if (st != 0 || !info->ContainerSupport) {
        memset(info, 0, sizeof *info);
        return MJERR_STREAM_FORMAT_ERR;
    }
    return MJ_S_OK;
}

static void on_progress(void *ctx, char *line)
{
    mj_inst *m = ctx;
    const char *e = line;
    while ((*e >= 'a' && *e <= 'z') || (*e >= '0' && *e <= '9') || *e == '_')
        e++;
    pthread_mutex_lock(&m->lock);
    if (!strncmp(line, "out_time_us=", 12) && atoll(line + 12) > 0) {
        m->position = atoll(line + 12) * 10;
        if (m->duration > 0 && m->position > m->duration)
            m->position = m->duration;
    } else if (*line && !m->err[0] && !(e > line && *e == '=')) {
        snprintf(m->err, sizeof m->err, "%s", line);   /* ffmpeg's first error line */
    }
    pthread_mutex_unlock(&m->lock);
}

int mj_convert(mj_inst *m, const uint16_t *src16, const uint16_t *dst16, int maxW, int maxH,
               const char *const *codec, const char *fmt)
{
    static const unsigned rates[] = {11025, 22050, 44100, 16000, 24000, 32000, 48000};
    AVStreamInfo info;
    char *src = mj_path(src16), *dst = mj_path(dst16), *in = NULL, *out = NULL, vf[160];
    const char *argv[48];
    int n = 0, i, rc, fd, st, rate_ok = 0;

    if (!m)
        return MJERR_FATAL_ERR;
    pthread_mutex_lock(&m->lock);
    m->stop = 0;
    m->duration = m->position = 0;
    m->err[0] = 0;
    pthread_mutex_unlock(&m->lock);
    maxW &= ~1;   /* the maximum size is clipped downward to even */
    maxH &= ~1;
    rc = maxW < 2 ? MJERR_WIDTH_ERR : maxH < 2 ? MJERR_HEIGHT_ERR : mj_probe(src, &info);
    if (rc == MJ_S_OK && !info.NumOfVideoStream)
        rc = MJERR_VIDEO_STREAM_NOT_FOUND;
    if (rc == MJ_S_OK) {
        if (!dst || (fd = open(dst, O_WRONLY | O_CREAT | O_TRUNC | O_CLOEXEC, 0666)) < 0)
            rc = MJERR_OUTPUTFILE_OPEN_ERR;
        else
            close(fd);
    }
    if (rc == MJ_S_OK && (asprintf(&in, "file:%s", src) < 0 || asprintf(&out, "file:%s", dst) < 0))
        rc = MJERR_FATAL_ERR;
    if (rc == MJ_S_OK) {
        pthread_mutex_lock(&m->lock);
        m->duration = info.Duration;
        pthread_mutex_unlock(&m->lock);
        /* fit maxW x maxH keeping the aspect, never enlarging, both sizes even */
        snprintf(vf, sizeof vf, "scale=w='min(iw,%d)':h='min(ih,%d)':force_original_aspect_ratio=decrease:force_divisible_by=2", maxW, maxH);
        const char *head[] = {"ffmpeg", "-nostdin", "-v", "error", "-nostats", "-progress", "pipe:1", "-y",
                              "-i", in, "-map", "0:v:0", "-map", "0:a:0?", "-vf", vf, NULL};
        for (i = 0; head[i]; i++)
            argv[n++] = head[i];
        for (i = 0; codec[i]; i++)
            argv[n++] = codec[i];
        /* audio as the program's format checks accept it: 1 or 2 channels, a listed rate */
        for (i = 0; i < 7; i++)
            rate_ok |= info.AudioSamplesPerSecond == rates[i];
        if (info.AudioNumOfChannel > 2) {
            argv[n++] = "-ac"; argv[n++] = "2";
        }
        if (info.NumOfAudioStream && !rate_ok) {
            argv[n++] = "-ar"; argv[n++] = "48000";
        }
        argv[n++] = "-f"; argv[n++] = fmt; argv[n++] = out; argv[n] = NULL;
        st = run_child(m, (char *const *)argv, on_progress, m);
        pthread_mutex_lock(&m->lock);
        if (m->stop)
            rc = MJ_S_OK;   /* stopped: the caller tells a cancel by its own flag */
        else if (st == 0)
            m->position = m->duration;
        else
            rc = strstr(m->err, "No space left") ? MJERR_DISK_SPECE_ERR : MJERR_FATAL_ERR;
        pthread_mutex_unlock(&m->lock);
    }
    pthread_mutex_lock(&m->lock);
    if (rc != MJ_S_OK && !m->err[0])
        snprintf(m->err, sizeof m->err, "error 0x%08X: %s -> %s", (unsigned)rc, src ? src : "", dst ? dst : "");
    pthread_mutex_unlock(&m->lock);
    free(src); free(dst); free(in); free(out);
    return rc;
}

EXPORT int CreateInstanceFunc(void **out)
{
    mj_inst *m = out ? calloc(1, sizeof *m) : NULL;
    if (!m)
        return MJERR_FATAL_ERR;
    pthread_mutex_init(&m->lock, NULL);
    *out = m;
    return MJ_S_OK;
}

/* Kills the running ffmpeg, if any; returns whether one was running. */
static int stop(mj_inst *m)
{
    int running;
    pthread_mutex_lock(&m->lock);
    m->stop = 1;
    running = m->pid > 0;
    if (running)
        kill(m->pid, SIGKILL);
    pthread_mutex_unlock(&m->lock);
    return running;
}

EXPORT int DeleteInstanceFunc(void *h)
{
    mj_inst *m = h;
    if (!m)
        return MJ_S_OK;
    if (stop(m))
        return MJ_S_OK;   /* a Convert is still returning on another thread: leave it the instance */
    pthread_mutex_destroy(&m->lock);
    free(m);
    return MJ_S_OK;
}

EXPORT int StopFunc(void *h)
{
    if (!h)
        return MJERR_FATAL_ERR;
    stop(h);
    return MJ_S_OK;
}

EXPORT int GetDurationFunc(void *h, int64_t *duration)
{
    mj_inst *m = h;
    if (!m || !duration)
        return MJERR_FATAL_ERR;
    pthread_mutex_lock(&m->lock);
    *duration = m->duration;
    pthread_mutex_unlock(&m->lock);
    return MJ_S_OK;
}

EXPORT int GetCurrentPositionFunc(void *h, int64_t *position)
{
    mj_inst *m = h;
    if (!m || !position)
        return MJERR_FATAL_ERR;
    pthread_mutex_lock(&m->lock);
    *position = m->position;
    pthread_mutex_unlock(&m->lock);
    return MJ_S_OK;
}
