/*
 * Stand-in for the modem lines of a serial line, for the serial rig: a pseudo-terminal made by
 * socat has no modem lines, and Mono's SerialPort fails to open it with "Inappropriate ioctl for
 * device". Preloaded (LD_PRELOAD), this lets TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC succeed on a
 * terminal whose kernel answers ENOTTY, and keeps the lines that were set.
 * Build: gcc -shared -fPIC -o stubs/ptyioctl.so stubs/ptyioctl.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <unistd.h>

static int modem_lines;

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list ap;
    va_start(ap, request);
    int *arg = va_arg(ap, int *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = dlsym(RTLD_NEXT, "ioctl");
    int res = real_ioctl(fd, request, arg);
    if (res != -1 || errno != ENOTTY || !isatty(fd))
        return res;
    switch (request) {
    case TIOCMGET: *arg = modem_lines; return 0;
    case TIOCMSET: modem_lines = *arg; return 0;
    case TIOCMBIS: modem_lines |= *arg; return 0;
    case TIOCMBIC: modem_lines &= ~*arg; return 0;
    }
    return res;
}
