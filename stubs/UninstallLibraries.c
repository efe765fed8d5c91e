/* Stand-in for the vendor's Windows-only native uninstallers that dllLoader.cs binds:
 * ServiceUninstall.dll, HalUninstall.dll, DeviceUninstall.dll, KillProcess.dll and
 * UninstallFanCtrlSvcLib.dll. The services, drivers and devices they remove do not exist
 * here, so each is plain: the build compiles this file once per library with
 * -DLIBRARY=<Library>, and the library answers from the environment:
 *   UninstallCount  returns 1;
 *   UninstallResult returns the integer in <Library>_RESULT (0 when unset);
 *   the true/false calls return false when <Library>_FAIL=1, else true. */
#include <stdlib.h>
#include <string.h>

#define NAME(library) #library
#define SETTING(library, suffix) NAME(library) suffix

static int succeeded(void)
{
    const char *fail = getenv(SETTING(LIBRARY, "_FAIL"));
    return !(fail && strcmp(fail, "1") == 0);
}

int UninstallCount(void) { return 1; }

int UninstallResult(void)
{
    const char *result = getenv(SETTING(LIBRARY, "_RESULT"));
    return result ? atoi(result) : 0;
}

int WiseUninstall(void) { return succeeded(); }
int WiseHalUninstall(void) { return succeeded(); }
int WiseDevicesUninstall(void) { return succeeded(); }
int uninstallFanControlService(void) { return succeeded(); }
