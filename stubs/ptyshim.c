/*
 * Stand-in shim, not part of BCReport: an LD_PRELOAD library for running BCReport under
 * Mono against the analyzer stand-in (stubs/analyzer.py). Mono 6.8's SerialPort gives up on
 * a pseudo-terminal with "Inappropriate ioctl for device", because the modem-line ioctls
 * TIOCMGET and TIOCMSET fail there with ENOTTY. When the real call fails that way, this shim
 * makes those two succeed, with TIOCMGET reporting no lines set. Every other call is passed on.
 *
 * Build: gcc -shared -fPIC -o ptyshim.so ptyshim.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list ap;
    void *arg;
    int result;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);

    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");

    result = real_ioctl(fd, request, arg);
    if (result == -1 && errno == ENOTTY && (request == TIOCMGET || request == TIOCMSET)) {
        if (request == TIOCMGET)
            *(int *)arg = 0;
        return 0;
    }
    return result;
}
