/*
 * STAND-IN for a serial line's parity on the device stand-in's pseudo-terminal, for a driver that
 * asks for even parity (JcmValidator). A pseudo-terminal carries bytes, not a line: Linux takes
 * every setting but parity, clears PARENB, and glibc then reports EINVAL, so .NET's SerialPort
 * refuses to open. Preloaded into the kiosk's process (LD_PRELOAD, see the README), this tcsetattr
 * lets that one refusal pass on a pseudo-terminal (major numbers 136-143); any other result, and
 * any other device, stays as the C library gives it.
 * Build: cc -shared -fPIC -O2 -o libptyparity.so ptyparity.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stddef.h>
#include <sys/stat.h>
#include <sys/sysmacros.h>
#include <termios.h>

int tcsetattr(int fd, int optional_actions, const struct termios *termios_p)
{
    static int (*next_tcsetattr)(int, int, const struct termios *);
    if (next_tcsetattr == NULL)
        next_tcsetattr = (int (*)(int, int, const struct termios *))dlsym(RTLD_NEXT, "tcsetattr");

    int result = next_tcsetattr(fd, optional_actions, termios_p);
    if (result != 0 && errno == EINVAL && (termios_p->c_cflag & PARENB))
    {
        struct stat st;
        if (fstat(fd, &st) == 0 && S_ISCHR(st.st_mode) && major(st.st_rdev) >= 136 && major(st.st_rdev) <= 143)
            return 0;
        errno = EINVAL;
    }
    return result;
}
