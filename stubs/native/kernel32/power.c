/* Stand-in for the Win32 kernel32 power calls on this machine, which has no power control for
   this program: SetSystemPowerState reports the request on stderr and returns success without
   suspending anything. */
#include <stdint.h>
#include <stdio.h>

void *GetCurrentProcess(void)
{
	return (void *)(intptr_t)-1; /* the pseudo handle, as on Windows */
}

int SetSystemPowerState(int fSuspend, int fForce)
{
	fprintf(stderr, "SetSystemPowerState: %s requested%s; stand-in, nothing suspended\n",
		fSuspend ? "suspend" : "hibernate", fForce ? " (forced)" : "");
	fflush(stderr);
	return 1;
}
