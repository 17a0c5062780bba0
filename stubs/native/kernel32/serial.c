/* Stand-in for the Win32 serial-port calls of kernel32 on this machine (no COM ports here).
 * COM port n is the file or pseudo-terminal named COMn in the current folder: a plain file of
 * NMEA text, or a pty fed by another process, stands for the receiver. A handle is the file
 * descriptor; errors are left in errno, which Mono reads for SetLastError. */
#include <errno.h>
#include <fcntl.h>
#include <stdint.h>
#include <string.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <termios.h>
#include <time.h>
#include <unistd.h>

typedef uint32_t DWORD;
typedef struct { DWORD ReadIntervalTimeout, ReadTotalTimeoutMultiplier, ReadTotalTimeoutConstant,
	WriteTotalTimeoutMultiplier, WriteTotalTimeoutConstant; } COMMTIMEOUTS;
typedef struct { DWORD DCBlength, BaudRate, Flags; uint16_t wReserved, XonLim, XoffLim;
	uint8_t ByteSize, Parity, StopBits; char XonChar, XoffChar, ErrorChar, EofChar, EvtChar;
	uint16_t wReserved1; } DCB;

#define MAXDWORD 0xFFFFFFFFu
#define PORTS 256
static COMMTIMEOUTS timeouts[PORTS];
static DCB states[PORTS];

static int port_ok(int h) { if (h >= 0 && h < PORTS) return 1; errno = EBADF; return 0; }
static long long now_ms(void) {
	struct timespec t; clock_gettime(CLOCK_MONOTONIC, &t);
	return t.tv_sec * 1000LL + t.tv_nsec / 1000000;
}

/* For CharSet.Auto Mono passes UTF-8 here and binds the plain name first (CreateFileA only
 * without it, never CreateFileW). "\\.\COMn" and CE's "COMn:" both open COMn. Access, sharing
 * and creation flags are not used. */
int CreateFile(const char *name, int access, int share, void *sa, int creation, int flags, void *tmpl)
{
	char path[64];
	if (strncmp(name, "\\\\.\\", 4) == 0) name += 4;
	strncpy(path, name, sizeof path - 1); path[sizeof path - 1] = 0;
	if (path[0] && path[strlen(path) - 1] == ':') path[strlen(path) - 1] = 0;
	int fd = open(path, O_RDWR | O_NOCTTY | O_NONBLOCK);
	if (fd < 0) return -1;
	if (fd >= PORTS) { close(fd); errno = EMFILE; return -1; }
	struct termios tio;
	if (tcgetattr(fd, &tio) == 0) { cfmakeraw(&tio); tcsetattr(fd, TCSANOW, &tio); }
	memset(&timeouts[fd], 0, sizeof(COMMTIMEOUTS));
	memset(&states[fd], 0, sizeof(DCB));
	states[fd].DCBlength = sizeof(DCB); states[fd].BaudRate = 9600; states[fd].Flags = 1;
	states[fd].ByteSize = 8;
	return fd;
}

int CloseHandle(int h) { return port_ok(h) && close(h) == 0; }

/* Win32 read timeouts: total = multiplier * n + constant (0: none); an interval timeout between
 * bytes; interval MAXDWORD returns as soon as anything is read, and at once if the total is 0.
 * A file at its end, or a pty with no writer, has no data yet. */
int ReadFile(int h, char *buf, int n, int *nread, void *overlapped)
{
	if (!port_ok(h)) return 0;
	COMMTIMEOUTS *t = &timeouts[h];
	long long start = now_ms(), last = start;
	long long total = (t->ReadTotalTimeoutMultiplier == MAXDWORD ? 0 :
		(long long)t->ReadTotalTimeoutMultiplier * n) + t->ReadTotalTimeoutConstant;
	int any = t->ReadIntervalTimeout == MAXDWORD, got = 0;
	*nread = 0;
	while (got < n) {
		ssize_t r = read(h, buf + got, n - got);
		if (r > 0) { got += r; last = now_ms(); continue; }
		if (r < 0 && errno != EAGAIN && errno != EIO) return 0;
		long long t_now = now_ms();
		if ((any && (got > 0 || total == 0)) || (total > 0 && t_now - start >= total) ||
			(got > 0 && !any && t->ReadIntervalTimeout && t_now - last >= t->ReadIntervalTimeout))
			break;
		usleep(2000);
	}
	*nread = got;
	return 1;
}

/* A plain file gets the bytes at its end, so the read position stays where it is. */
int WriteFile(int h, const char *buf, int n, int *nwritten, void *overlapped)
{
	struct stat st;
	ssize_t r;
	if (!port_ok(h) || fstat(h, &st) != 0) return 0;
	r = S_ISREG(st.st_mode) ? pwrite(h, buf, n, st.st_size) : write(h, buf, n);
	if (r < 0 && errno != EAGAIN) return 0;
	*nwritten = r < 0 ? 0 : (int)r;
	return 1;
}

int GetCommTimeouts(int h, COMMTIMEOUTS *t) { if (!port_ok(h)) return 0; *t = timeouts[h]; return 1; }
int SetCommTimeouts(int h, COMMTIMEOUTS *t) { if (!port_ok(h)) return 0; timeouts[h] = *t; return 1; }
int GetCommState(int h, DCB *d) { if (!port_ok(h)) return 0; *d = states[h]; return 1; }

/* The rate is only kept (a pty has no line speed); 0 is refused as Windows does. */
int SetCommState(int h, DCB *d)
{
	if (!port_ok(h)) return 0;
	if (d->BaudRate == 0) { errno = EINVAL; return 0; }
	states[h] = *d;
	return 1;
}

/* PURGE_TXCLEAR 4 and PURGE_RXCLEAR 8 drop a pty's queues; a plain file keeps its text. */
int PurgeComm(int h, int flags)
{
	if (!port_ok(h)) return 0;
	if (isatty(h) && (flags & 12)) tcflush(h, (flags & 12) == 12 ? TCIOFLUSH : (flags & 8) ? TCIFLUSH : TCOFLUSH);
	return 1;
}

/* SETRTS 3, CLRRTS 4, SETDTR 5, CLRDTR 6 on a pty's modem lines; other functions and plain
 * files just succeed. */
int EscapeCommFunction(int h, int func)
{
	int bit = (func == 3 || func == 4) ? TIOCM_RTS : TIOCM_DTR;
	if (!port_ok(h)) return 0;
	if (isatty(h) && func >= 3 && func <= 6)
		ioctl(h, (func == 3 || func == 5) ? TIOCMBIS : TIOCMBIC, &bit);
	return 1;
}
