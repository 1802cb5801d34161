/* Stand-in for the tax device's native library Lib\GetSKSB.dll (a device; not rebuilt). On
 * Windows the device's own library is used. Configured from environment variables as the
 * Cryp_Ctl stand-in is: TAXDEVICE_COUNT, two digits, one count per kind of device (default "00");
 * TAXDEVICE_TYPE, the device type (default 0). */
#include <stdlib.h>

const char *GetSKSBCount(void)
{
    const char *count = getenv("TAXDEVICE_COUNT");
    return count != NULL ? count : "00";
}

int GetSKSBType(void)
{
    const char *type = getenv("TAXDEVICE_TYPE");
    return type != NULL ? atoi(type) : 0;
}
