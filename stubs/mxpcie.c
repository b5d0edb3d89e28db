/* Stand-in for the board's native library (mxpcie.dll), which is the device's and can't be had here.
 * The board's identity comes from MXPCIE_MODEL and MXPCIE_SERIAL; each slot change is one line on
 * standard output, or appended to the file that MXPCIE_LOG names. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

int GetModelInfo(char *modelName, char *serialNumber)
{
    const char *model = getenv("MXPCIE_MODEL"), *serial = getenv("MXPCIE_SERIAL");
    modelName[0] = serialNumber[0] = '\0';
    if (model == NULL)
        return -1;
    /* The caller's StringBuilder holds 15 characters and a NUL. */
    strncat(modelName, model, 15);
    if (serial)
        strncat(serialNumber, serial, 15);
    return 0;
}

int SetPCIESlotStatus(int slot, int status)
{
    const char *path = getenv("MXPCIE_LOG");
    FILE *out = path ? fopen(path, "a") : stdout;
    if (out == NULL)
        return -1;
    fprintf(out, "slot %d power %s\n", slot, status ? "on" : "off");
    if (path)
        fclose(out);
    else
        fflush(out);
    return 0;
}
