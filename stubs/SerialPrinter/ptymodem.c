/*
 * Part of the serial receipt printer stand-in (see serial_printer.py): the modem lines of its
 * pseudo-terminal. A real serial port carries DTR/RTS out and DSR/CTS/CD in; the kernel's
 * pseudo-terminal has no such lines and refuses their ioctls (ENOTTY), so the printer port, which
 * raises DTR and RTS when it opens, could not open it. Preloaded into the program
 * (LD_PRELOAD=libptymodem.so), this gives every pseudo-terminal the lines of a connected, ready
 * printer: DTR/RTS keep what the program sets, DSR, CTS and CD read as raised. Every other ioctl,
 * and these on any other device, go to the C library unchanged.
 * Build: gcc -shared -fPIC -O2 -o libptymodem.so ptymodem.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <sys/sysmacros.h>

static int lines = TIOCM_DSR | TIOCM_CTS | TIOCM_CD;

static int is_pty(int fd)
{
    struct stat st;
    /* Unix98 pseudo-terminal slaves have majors 136 to 143. */
    return fstat(fd, &st) == 0 && S_ISCHR(st.st_mode) && major(st.st_rdev) >= 136 && major(st.st_rdev) <= 143;
}

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list ap;
    va_start(ap, request);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");

    int result = real_ioctl(fd, request, arg);
    if (result != -1 || errno != ENOTTY || !is_pty(fd))
        return result;

    const int out = TIOCM_DTR | TIOCM_RTS;
    switch (request)
    {
    case TIOCMGET:
        *(int *)arg = lines;
        return 0;
    case TIOCMSET:
        lines = (lines & ~out) | (*(int *)arg & out);
        return 0;
    case TIOCMBIS:
        lines |= *(int *)arg & out;
        return 0;
    case TIOCMBIC:
        lines &= ~(*(int *)arg & out);
        return 0;
    default:
        return result;
    }
}
