/* Stand-in for the Win32 winmm mixer calls on this machine, which has no sound mixer device.
   One mixer (id 0) with two destination lines, speakers and recording, each with a stereo
   volume fader (0..65535) and a uniform mute switch, held in memory for the life of the
   process. Structures and values follow mmsystem.h (byte packed); no notifications are sent. */
#include <stdint.h>
#include <string.h>

typedef uint32_t DWORD;
typedef uint32_t MMRESULT;

#pragma pack(push, 1)
typedef struct {
	DWORD cbStruct, dwDestination, dwSource, dwLineID, fdwLine;
	uintptr_t dwUser;
	DWORD dwComponentType, cChannels, cConnections, cControls;
	char szShortName[16], szName[64];
	struct { DWORD dwType, dwDeviceID; uint16_t wMid, wPid; uint32_t vDriverVersion; char szPname[32]; } Target;
} MIXERLINEA;
typedef struct {
	DWORD cbStruct, dwControlID, dwControlType, fdwControl, cMultipleItems;
	char szShortName[16], szName[64];
	DWORD dwMinimum, dwMaximum, boundsReserved[4];
	DWORD cSteps, metricsReserved[5];
} MIXERCONTROLA;
typedef struct {
	DWORD cbStruct, dwLineID, dwControlIDOrType, cControls, cbmxctrl;
	MIXERCONTROLA *pamxctrl;
} MIXERLINECONTROLSA;
typedef struct {
	DWORD cbStruct, dwControlID, cChannels;
	union { void *hwndOwner; DWORD cMultipleItems; } u;
	DWORD cbDetails;
	void *paDetails;
} MIXERCONTROLDETAILS;
#pragma pack(pop)

enum {
	NOERROR = 0, BADDEVICEID = 2, INVALHANDLE = 5, NOMEM = 7, INVALFLAG = 10, INVALPARAM = 11,
	MIXERR_INVALLINE = 1024, MIXERR_INVALCONTROL = 1025, MIXERR_INVALVALUE = 1026
};
#define OBJECTF_HANDLE 0x80000000u
#define OBJECTF_TYPEMASK 0x70000000u
#define CT_VOLUME 0x50030001u
#define CT_MUTE 0x20010002u
#define NLINES 2
#define NCONTROLS 2 /* per line: 0 volume, 1 mute; control id = line * NCONTROLS + index */
#define NHANDLES 16

static struct line {
	DWORD type; const char *shortName, *name;
	DWORD volume[2]; int32_t mute;
} lines[NLINES] = {
	{ 4 /* DST_SPEAKERS */, "Speakers", "Speakers", { 0x8080, 0x8080 }, 0 },
	{ 7 /* DST_WAVEIN */, "Recording", "Recording Control", { 0x8080, 0x8080 }, 0 },
};
static int opened[NHANDLES];

/* Checks an HMIXEROBJ as the flags describe it: an open handle, or mixer id 0. */
static MMRESULT check(void *obj, DWORD flags)
{
	uintptr_t h = (uintptr_t)obj;
	if (flags & OBJECTF_HANDLE)
		return (flags & OBJECTF_TYPEMASK) == 0 && h >= 0x100 && h < 0x100 + NHANDLES && opened[h - 0x100]
			? NOERROR : INVALHANDLE;
	return (flags & OBJECTF_TYPEMASK) == 0 && h == 0 ? NOERROR : BADDEVICEID;
}

static void fill_control(int l, int k, MIXERCONTROLA *c)
{
	memset(c, 0, sizeof *c);
	c->cbStruct = sizeof *c;
	c->dwControlID = l * NCONTROLS + k;
	c->dwControlType = k ? CT_MUTE : CT_VOLUME;
	c->fdwControl = k ? 1 /* UNIFORM */ : 0;
	strcpy(c->szShortName, k ? "Mute" : "Volume");
	strcpy(c->szName, k ? "Mute" : "Volume");
	c->dwMaximum = k ? 1 : 65535;
	c->cSteps = k ? 0 : 65536;
}

MMRESULT mixerOpen(void **phmx, uint32_t uMxId, uintptr_t dwCallback, uintptr_t dwInstance, DWORD fdwOpen)
{
	DWORD cb = fdwOpen & 0x00070000u;
	if (!phmx) return INVALPARAM;
	if (cb != 0 && cb != 0x00010000u /* CALLBACK_WINDOW */) return INVALFLAG;
	if ((fdwOpen & (OBJECTF_HANDLE | OBJECTF_TYPEMASK)) || uMxId != 0) return BADDEVICEID;
	for (int i = 0; i < NHANDLES; i++)
		if (!opened[i]) { opened[i] = 1; *phmx = (void *)(uintptr_t)(0x100 + i); return NOERROR; }
	return NOMEM;
}

MMRESULT mixerClose(void *hmx)
{
	MMRESULT r = check(hmx, OBJECTF_HANDLE);
	if (r == NOERROR) opened[(uintptr_t)hmx - 0x100] = 0;
	return r;
}

MMRESULT mixerGetLineInfoA(void *obj, MIXERLINEA *p, DWORD flags)
{
	MMRESULT r = check(obj, flags);
	int l = -1;
	if (r) return r;
	if (!p || p->cbStruct < sizeof *p) return INVALPARAM;
	switch (flags & 0xF) {
	case 0: l = p->dwDestination < NLINES ? (int)p->dwDestination : -1; break; /* DESTINATION */
	case 1: break; /* SOURCE: the destinations have no source lines */
	case 2: l = p->dwLineID - 0xFFFF0000u < NLINES ? (int)(p->dwLineID - 0xFFFF0000u) : -1; break;
	case 3: for (int i = 0; i < NLINES; i++) if (lines[i].type == p->dwComponentType) l = i; break;
	case 4: break; /* TARGETTYPE: no wave devices here */
	default: return INVALFLAG;
	}
	if (l < 0) return MIXERR_INVALLINE;
	memset(p, 0, sizeof *p);
	p->cbStruct = sizeof *p;
	p->dwDestination = l;
	p->dwLineID = 0xFFFF0000u + l;
	p->fdwLine = 1; /* ACTIVE */
	p->dwComponentType = lines[l].type;
	p->cChannels = 2;
	p->cControls = NCONTROLS;
	strcpy(p->szShortName, lines[l].shortName);
	strcpy(p->szName, lines[l].name);
	strcpy(p->Target.szPname, "Stand-in Mixer");
	return NOERROR;
}

MMRESULT mixerGetLineControlsA(void *obj, MIXERLINECONTROLSA *p, DWORD flags)
{
	MMRESULT r = check(obj, flags);
	DWORD l = p ? p->dwLineID - 0xFFFF0000u : 0, id;
	if (r) return r;
	if (!p || p->cbStruct < sizeof *p || !p->pamxctrl || p->cbmxctrl < sizeof(MIXERCONTROLA)) return INVALPARAM;
	switch (flags & 0xF) {
	case 0: /* ALL */
		if (l >= NLINES) return MIXERR_INVALLINE;
		if (p->cControls != NCONTROLS) return INVALPARAM;
		for (int k = 0; k < NCONTROLS; k++)
			fill_control(l, k, (MIXERCONTROLA *)((char *)p->pamxctrl + k * p->cbmxctrl));
		return NOERROR;
	case 1: /* ONEBYID */
		id = p->dwControlIDOrType;
		if (p->cControls != 1) return INVALPARAM;
		if (id >= NLINES * NCONTROLS) return MIXERR_INVALCONTROL;
		p->dwLineID = 0xFFFF0000u + id / NCONTROLS;
		fill_control(id / NCONTROLS, id % NCONTROLS, p->pamxctrl);
		return NOERROR;
	case 2: /* ONEBYTYPE */
		if (l >= NLINES) return MIXERR_INVALLINE;
		if (p->cControls != 1) return INVALPARAM;
		for (int k = 0; k < NCONTROLS; k++)
			if (p->dwControlIDOrType == (k ? CT_MUTE : CT_VOLUME)) { fill_control(l, k, p->pamxctrl); return NOERROR; }
		return MIXERR_INVALCONTROL;
	}
	return INVALFLAG;
}

/* Checks shared by the get and set calls; on success names the line and the control index. */
static MMRESULT details(void *obj, MIXERCONTROLDETAILS *p, DWORD flags, struct line **ln, int *k)
{
	MMRESULT r = check(obj, flags);
	if (r) return r;
	if (!p || p->cbStruct < sizeof *p || !p->paDetails || p->cbDetails < 4) return INVALPARAM;
	if ((flags & 0xF) > 1) return INVALFLAG;
	if ((flags & 0xF) == 1) return INVALPARAM; /* neither list texts nor custom controls here */
	if (p->dwControlID >= NLINES * NCONTROLS) return MIXERR_INVALCONTROL;
	*ln = &lines[p->dwControlID / NCONTROLS];
	*k = p->dwControlID % NCONTROLS;
	/* A uniform control takes one channel; the stereo fader takes one (all alike) or both. */
	return p->cChannels == 1 || (*k == 0 && p->cChannels == 2) ? NOERROR : INVALPARAM;
}

MMRESULT mixerGetControlDetailsA(void *obj, MIXERCONTROLDETAILS *p, DWORD flags)
{
	struct line *ln; int k;
	MMRESULT r = details(obj, p, flags, &ln, &k);
	if (r) return r;
	char *v = p->paDetails;
	if (k) *(int32_t *)v = ln->mute;
	else if (p->cChannels == 1) *(DWORD *)v = ln->volume[0] > ln->volume[1] ? ln->volume[0] : ln->volume[1];
	else for (int c = 0; c < 2; c++) *(DWORD *)(v + c * p->cbDetails) = ln->volume[c];
	return NOERROR;
}

MMRESULT mixerSetControlDetails(void *obj, MIXERCONTROLDETAILS *p, DWORD flags)
{
	struct line *ln; int k;
	MMRESULT r = details(obj, p, flags, &ln, &k);
	if (r) return r;
	char *v = p->paDetails;
	if (k) { ln->mute = *(int32_t *)v != 0; return NOERROR; }
	for (DWORD c = 0; c < p->cChannels; c++)
		if (*(DWORD *)(v + c * p->cbDetails) > 65535) return MIXERR_INVALVALUE;
	for (int c = 0; c < 2; c++)
		ln->volume[c] = *(DWORD *)(v + (p->cChannels == 1 ? 0 : c) * p->cbDetails);
	return NOERROR;
}
