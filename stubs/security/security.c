/* Stand-in for SECURITY.DLL, the hardware dongle's library: utDLLGetDongleSerialNumber answers the
   serial number of the plugged-in dongle. There is no dongle here, so the number is taken from the
   SECURITY_DONGLE_SERIAL environment variable (0 when it is unset). Built by gcc as SECURITY.DLL
   beside the programs that load it. */
#include <stdlib.h>

int utDLLGetDongleSerialNumber(void)
{
    const char *serial = getenv("SECURITY_DONGLE_SERIAL");
    return serial ? atoi(serial) : 0;
}
