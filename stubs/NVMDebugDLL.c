/*
 * Stand-in for NVMDebugDLL (libNVMDebugDLL.so), the native library of the emulated unit, with
 * the calls that MCXSimulatorInterface makes on every start. Not the unit's library: it calls
 * none of the callbacks it is given and answers the stand-in unit's BIOS version.
 */
#define BIOS_VERSION 312 /* shown as "bios 3.12" */

typedef int (*status_callback)(int threadId, int appEvent);
typedef void (*log_callback)(char *msg, short detail);

void Init(status_callback callback, int sessionId, unsigned char commOnly)
{
}

void SetLog(log_callback callback, const char *logFile, short detailsLevel)
{
}

void Done(void)
{
}

int GetBiosVer(void)
{
	return BIOS_VERSION;
}

void Reset(void)
{
}
