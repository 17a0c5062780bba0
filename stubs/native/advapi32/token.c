/* Stand-in for the Win32 advapi32 token calls on this machine, which has no Windows security
   tokens: every process token opens and every privilege can be enabled. */
#include <errno.h>
#include <stdint.h>
#include <string.h>

typedef struct { uint32_t LowPart; int32_t HighPart; } LUID;

int OpenProcessToken(void *process, uint32_t access, void **token)
{
	if (!token) { errno = 87; /* ERROR_INVALID_PARAMETER */ return 0; }
	*token = (void *)(uintptr_t)0x7070; /* any non-null token handle */
	return 1;
}

/* The privileges this stand-in knows, with their Windows LUIDs (SE_SHUTDOWN_PRIVILEGE is 19). */
static int lookup(const char *name, LUID *luid)
{
	if (!luid || !name) { errno = 87; return 0; }
	if (strcmp(name, "SeShutdownPrivilege") != 0) { errno = 1313; /* ERROR_NO_SUCH_PRIVILEGE */ return 0; }
	luid->LowPart = 19;
	luid->HighPart = 0;
	return 1;
}

int LookupPrivilegeValueA(const char *system, const char *name, LUID *luid)
{
	return lookup(name, luid);
}

int LookupPrivilegeValueW(const uint16_t *system, const uint16_t *name, LUID *luid)
{
	char narrow[64];
	size_t i = 0;
	for (; name && name[i] && i < sizeof narrow - 1; i++)
		narrow[i] = name[i] < 128 ? (char)name[i] : '?';
	narrow[i] = 0;
	return lookup(name ? narrow : NULL, luid);
}

int AdjustTokenPrivileges(void *token, int disableAll, void *newState, uint32_t length,
	void *previousState, uint32_t *returnLength)
{
	if (!token || (!disableAll && !newState)) { errno = 87; return 0; }
	if (returnLength) *returnLength = 0;
	errno = 0; /* ERROR_SUCCESS: all requested privileges were assigned */
	return 1;
}
