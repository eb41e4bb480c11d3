/* Stand-in for the modem-control lines (DTR, RTS, CTS, DSR, CD) of a serial port.
 * A pseudo-terminal has no such lines and refuses the ioctls that read and set them, so mono's
 * SerialPort cannot open one. Preloaded (LD_PRELOAD), this answers TIOCMGET/TIOCMSET/TIOCMBIS/
 * TIOCMBIC where the device refuses them, from lines it keeps itself; every other ioctl, and those
 * on a real serial port, go to the C library unchanged. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
#include <sys/ioctl.h>

static int lines = TIOCM_DTR | TIOCM_RTS | TIOCM_CTS | TIOCM_DSR | TIOCM_CD;

int ioctl(int fd, unsigned long request, ...)
{
    static int (*next_ioctl)(int, unsigned long, ...);
    va_list args;
    va_start(args, request);
    void *arg = va_arg(args, void *);
    va_end(args);
    if (!next_ioctl) next_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    int result = next_ioctl(fd, request, arg);
    if (result == -1 && (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC))
    {
        int *bits = (int *)arg;
        if (request == TIOCMGET) *bits = lines;
        else if (request == TIOCMSET) lines = *bits;
        else if (request == TIOCMBIS) lines |= *bits;
        else lines &= ~*bits;
        result = 0;
    }
    return result;
}
