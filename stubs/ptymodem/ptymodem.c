/* Stand-in for the modem lines (DTR, RTS, CTS, ...) of a serial device, where a pseudo-terminal
 * pair made by socat stands in for the serial line. Preloaded into mono (LD_PRELOAD): Mono's
 * SerialPort.Open sets DTR and RTS with ioctl(TIOCMGET/TIOCMSET), which a pseudo-terminal
 * refuses, so the open fails. When one of the modem-line requests fails on a terminal, the lines
 * are kept here, per descriptor, as the device would keep them; every other call, and every call
 * that the device itself answers, goes to the C library unchanged. Built into bin/ by rs232.csproj. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <unistd.h>

#define MAX_FD 4096

static int s_lines[MAX_FD];

int ioctl(int fd, unsigned long request, ...)
{
	static int (*real_ioctl)(int, unsigned long, ...) = NULL;
	va_list ap;
	void *arg;
	int ret, err;

	va_start(ap, request);
	arg = va_arg(ap, void *);
	va_end(ap);
	if (real_ioctl == NULL)
		real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");

	ret = real_ioctl(fd, request, arg);
	err = errno;
	if (ret == -1 && (err == ENOTTY || err == EINVAL) && fd >= 0 && fd < MAX_FD && isatty(fd)) {
		int *lines = (int *)arg;
		switch (request) {
		case TIOCMGET: *lines = s_lines[fd]; return 0;
		case TIOCMSET: s_lines[fd] = *lines; return 0;
		case TIOCMBIS: s_lines[fd] |= *lines; return 0;
		case TIOCMBIC: s_lines[fd] &= ~*lines; return 0;
		}
	}
	errno = err;
	return ret;
}
