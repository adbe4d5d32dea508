/* Stands in for the modem-control lines of the skate serial board: an LD_PRELOAD shim that
 * answers TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC on a pseudo-terminal as a UART would, so Mono's
 * SerialPort with DtrEnable = true can open a socat pty.
 * Build: gcc -shared -fPIC -o libptyshim.so ptyshim.c -ldl */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <unistd.h>
#include <sys/ioctl.h>

#define MAXFD 1024

static int (*real_ioctl)(int, unsigned long, ...);
static int bits[MAXFD];
static char seen[MAXFD];

static int *modem(int fd) {
	static int spare;
	if (fd < 0 || fd >= MAXFD) {
		spare = TIOCM_DSR | TIOCM_CTS | TIOCM_CD;
		return &spare;
	}
	if (!seen[fd]) {
		seen[fd] = 1;
		bits[fd] = TIOCM_DSR | TIOCM_CTS | TIOCM_CD;
	}
	return &bits[fd];
}

int ioctl(int fd, unsigned long request, ...) {
	va_list ap;
	void *arg;
	int r, e, *m;

	va_start(ap, request);
	arg = va_arg(ap, void *);
	va_end(ap);
	if (!real_ioctl)
		real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
	r = real_ioctl(fd, request, arg);
	if (r == 0 || (errno != ENOTTY && errno != EINVAL) || !arg)
		return r;
	if (request != TIOCMGET && request != TIOCMSET && request != TIOCMBIS && request != TIOCMBIC)
		return r;
	e = errno;
	if (!isatty(fd)) {
		errno = e;
		return r;
	}
	m = modem(fd);
	switch (request) {
	case TIOCMGET: *(int *)arg = *m; break;
	case TIOCMSET: *m = *(int *)arg; break;
	case TIOCMBIS: *m |= *(int *)arg; break;
	case TIOCMBIC: *m &= ~*(int *)arg; break;
	}
	return 0;
}
