/* Stand-in helper for the serial devices (not project code): an LD_PRELOAD library that lets
 * Mono's SerialPort open a pseudo-terminal. A pty refuses the modem-line ioctls (TIOCMGET,
 * TIOCMSET, TIOCMBIS, TIOCMBIC) that SerialPort.Open uses; on a terminal that refuses them this
 * library answers them from a kept modem-line state. Every other call goes to the real ioctl.
 * Build: gcc -shared -fPIC -o libptyshim.so ptyshim.c -ldl
 * Use:   LD_PRELOAD=/path/to/libptyshim.so mono Program.exe
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <termios.h>
#include <unistd.h>

#define MAX_FD 1024
static int lines[MAX_FD];	/* modem lines of each fd, 0 = not yet set */

int ioctl(int fd, unsigned long request, ...)
{
	static int (*real_ioctl)(int, unsigned long, ...);
	va_list ap;
	void *arg;
	int r, err, *bits;

	va_start(ap, request);
	arg = va_arg(ap, void *);
	va_end(ap);
	if (!real_ioctl)
		real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
	r = real_ioctl(fd, request, arg);
	err = errno;
	if (r == 0 || (request != TIOCMGET && request != TIOCMSET && request != TIOCMBIS && request != TIOCMBIC)
		|| fd < 0 || fd >= MAX_FD || !isatty(fd)) {
		errno = err;
		return r;
	}
	if (lines[fd] == 0)
		lines[fd] = TIOCM_LE | TIOCM_DTR | TIOCM_RTS | TIOCM_CTS | TIOCM_CAR | TIOCM_DSR;
	bits = (int *)arg;
	if (request == TIOCMGET)
		*bits = lines[fd];
	else if (request == TIOCMSET)
		lines[fd] = *bits | TIOCM_LE;
	else if (request == TIOCMBIS)
		lines[fd] |= *bits;
	else
		lines[fd] = (lines[fd] & ~*bits) | TIOCM_LE;
	return 0;
}
