/* Stands in for the modem-control lines (DTR, RTS, CTS, DSR, CD) of a real serial port.
 * A pseudo-terminal has none: on Linux 5.13 and later TIOCMGET/TIOCMSET on it fail with
 * ENOTTY, and Mono 6.8's SerialPort.Open gives up on that (mono/mono#21203), so a socat
 * pseudo-terminal cannot stand in for a COM port. Loaded with LD_PRELOAD, this keeps the
 * lines the program sets and gives them back; every other ioctl goes to the C library. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <unistd.h>

static int lines;

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list ap;
    int *arg;
    int rc;

    va_start(ap, request);
    arg = va_arg(ap, int *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    rc = real_ioctl(fd, request, arg);
    if (rc == -1 && (errno == ENOTTY || errno == EINVAL) && isatty(fd))
    {
        switch (request)
        {
        case TIOCMGET: *arg = lines; return 0;
        case TIOCMSET: lines = *arg; return 0;
        case TIOCMBIS: lines |= *arg; return 0;
        case TIOCMBIC: lines &= ~*arg; return 0;
        }
    }
    return rc;
}
