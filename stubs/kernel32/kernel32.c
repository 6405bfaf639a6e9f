/*
 * kernel32 stand-in: the CopyFileEx entry that MelneRia's FileUtilities.CopyFile calls, for Mono on
 * Linux, which has no kernel32. MelneRia.dll.config maps "Kernel32.dll" to this library (<dllmap>).
 * It copies the file in 1 MB chunks, calls the progress routine as Windows does (stream switch, then
 * one call per chunk), honours the cancel flag, the routine's answers and COPY_FILE_FAIL_IF_EXISTS,
 * and gives the copy the source's mode and times. On failure errno holds the Win32 error code.
 */
#include <errno.h>
#include <fcntl.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

typedef int32_t (*progress_routine)(int64_t total, int64_t transferred, int64_t stream_size, int64_t stream_transferred,
                                    int32_t stream_number, int32_t reason, void *source, void *destination, void *data);

enum { PROGRESS_CONTINUE, PROGRESS_CANCEL, PROGRESS_STOP, PROGRESS_QUIET };
enum { CALLBACK_CHUNK_FINISHED, CALLBACK_STREAM_SWITCH };
#define COPY_FILE_FAIL_IF_EXISTS 0x1
#define ERROR_REQUEST_ABORTED 1235

/* Windows path (optionally \\?\-prefixed, with backslashes) to a path of this machine */
static char *local_path(const char *path)
{
    if (strncmp(path, "\\\\?\\", 4) == 0) path += 4;
    char *local = strdup(path);
    for (char *c = local; *c; c++)
        if (*c == '\\') *c = '/';
    return local;
}

static int win32_error(int error)
{
    switch (error) {
    case ENOENT: case ENOTDIR: return 3;  /* ERROR_PATH_NOT_FOUND */
    case EACCES: case EPERM: return 5;    /* ERROR_ACCESS_DENIED */
    case EEXIST: return 80;               /* ERROR_FILE_EXISTS */
    case ENOSPC: return 112;              /* ERROR_DISK_FULL */
    default: return error;
    }
}

int32_t CopyFileEx(const char *existing, const char *target, progress_routine progress, void *data,
                   int32_t *cancel, int32_t flags)
{
    char *source = local_path(existing), *destination = local_path(target);
    int in = -1, out = -1, error = 0, answer = PROGRESS_CONTINUE;
    struct stat st;
    static __thread char buffer[1 << 20];
    int64_t done = 0;

    if ((in = open(source, O_RDONLY)) < 0 || fstat(in, &st) < 0) { error = win32_error(errno); goto end; }
    out = open(destination, O_WRONLY | O_CREAT | O_TRUNC | ((flags & COPY_FILE_FAIL_IF_EXISTS) ? O_EXCL : 0), 0600);
    if (out < 0) { error = win32_error(errno); goto end; }
    if (progress) answer = progress(st.st_size, 0, st.st_size, 0, 1, CALLBACK_STREAM_SWITCH, NULL, NULL, data);
    for (;;) {
        if ((cancel && *cancel) || answer == PROGRESS_CANCEL || answer == PROGRESS_STOP) { error = ERROR_REQUEST_ABORTED; break; }
        ssize_t n = read(in, buffer, sizeof buffer);
        if (n == 0) break;
        if (n < 0 || write(out, buffer, n) != n) { error = win32_error(errno); break; }
        done += n;
        if (progress && answer != PROGRESS_QUIET)
            answer = progress(st.st_size, done, st.st_size, done, 1, CALLBACK_CHUNK_FINISHED, NULL, NULL, data);
    }
    if (!error) {
        struct timespec times[2] = { st.st_atim, st.st_mtim };
        fchmod(out, st.st_mode & 07777);
        futimens(out, times);
    }
end:
    if (in >= 0) close(in);
    if (out >= 0 && close(out) < 0 && !error) error = win32_error(errno);
    if (error && out >= 0 && answer != PROGRESS_STOP) unlink(destination);
    free(source);
    free(destination);
    errno = error;
    return error == 0;
}
