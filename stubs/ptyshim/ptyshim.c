/*
 * Stands in for the modem-control lines of a real serial port.
 * A socat pty has no DTR/RTS lines, so the TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC ioctls that Mono's
 * SerialPort issues when it opens a port fail with ENOTTY ("Inappropriate ioctl for device").
 * Loaded with LD_PRELOAD, this library lets those four succeed on a terminal whose driver refuses them
 * (TIOCMGET reads 0); every other ioctl, and these four on a real port, go to libc unchanged.
 * Built by stubs/module-link.sh: gcc -shared -fPIC -o ptyshim.so ptyshim.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <unistd.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list ap;
    void *arg;
    int rc;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    rc = real_ioctl(fd, request, arg);
    if (rc == -1 && (errno == ENOTTY || errno == EINVAL) && isatty(fd) &&
        (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
        if (request == TIOCMGET && arg)
            *(int *)arg = 0;
        errno = 0;
        return 0;
    }
    return rc;
}
