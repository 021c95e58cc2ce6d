/* Stands in for Windows' setupapi.dll: the machine's devices are the lines of devices.txt in the
   working directory, each a state and the device's hardware IDs, e.g.
   "enabled USB\VID_1C7A&PID_0603&REV_0200 USB\VID_1C7A&PID_0603".
   A change of state is written back to devices.txt and logged in devices.log.
   Mono reads errno as the last error of a call. */
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define ERROR_INVALID_DATA 13
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_NO_MORE_ITEMS 259
#define SPDRP_HARDWAREID 1
#define REG_MULTI_SZ 7
#define DICS_ENABLE 1
#define DICS_DISABLE 2

typedef struct
{
    uint32_t cbSize;
    uint8_t classGuid[16];
    uint32_t devInst;
    void *reserved;
} SP_DEVINFO_DATA;

typedef struct
{
    uint32_t cbSize;
    uint32_t InstallFunction;
    uint32_t StateChange;
    uint32_t Scope;
    uint32_t HwProfile;
} SP_PROPCHANGE_PARAMS;

typedef struct
{
    char state[16];
    char ids[1024];
    uint32_t stateChange;
} DEVICE;

typedef struct
{
    uint32_t count;
    DEVICE *devices;
} DEVICE_SET;

void *SetupDiGetClassDevsW(const void *classGuid, const uint16_t *enumerator, void *parent, uint32_t flags)
{
    DEVICE_SET *set = calloc(1, sizeof(DEVICE_SET));
    DEVICE device = { "", "", 0 };
    char line[1100];
    FILE *file = fopen("devices.txt", "r");
    while (file != NULL && fgets(line, sizeof(line), file) != NULL)
    {
        if (sscanf(line, "%15s %1023[^\r\n]", device.state, device.ids) < 1)
        {
            continue;
        }
        set->devices = realloc(set->devices, (set->count + 1) * sizeof(DEVICE));
        set->devices[set->count++] = device;
        device.ids[0] = 0;
    }
    if (file != NULL)
    {
        fclose(file);
    }
    errno = 0;
    return set;
}

int SetupDiEnumDeviceInfo(DEVICE_SET *set, uint32_t memberIndex, SP_DEVINFO_DATA *deviceInfoData)
{
    if (memberIndex >= set->count)
    {
        errno = ERROR_NO_MORE_ITEMS;
        return 0;
    }
    memset(deviceInfoData, 0, sizeof(SP_DEVINFO_DATA));
    deviceInfoData->cbSize = sizeof(SP_DEVINFO_DATA);
    deviceInfoData->devInst = memberIndex;
    errno = 0;
    return 1;
}

int SetupDiGetDeviceRegistryPropertyW(DEVICE_SET *set, SP_DEVINFO_DATA *deviceInfoData, uint32_t property,
    uint32_t *propertyRegDataType, uint8_t *propertyBuffer, uint32_t propertyBufferSize, uint32_t *requiredSize)
{
    const char *ids = set->devices[deviceInfoData->devInst].ids;
    uint32_t length = strlen(ids);
    if (property != SPDRP_HARDWAREID || length == 0)
    {
        errno = ERROR_INVALID_DATA;
        return 0;
    }
    /* REG_MULTI_SZ in UTF-16LE: each ID ends with a 0, and one more 0 ends the list. */
    *requiredSize = (length + 2) * 2;
    if (propertyBufferSize < *requiredSize)
    {
        errno = ERROR_INSUFFICIENT_BUFFER;
        return 0;
    }
    for (uint32_t i = 0; i <= length; i++)
    {
        propertyBuffer[2 * i] = ids[i] == ' ' ? 0 : ids[i];
        propertyBuffer[2 * i + 1] = 0;
    }
    propertyBuffer[2 * length + 2] = propertyBuffer[2 * length + 3] = 0;
    *propertyRegDataType = REG_MULTI_SZ;
    errno = 0;
    return 1;
}

int SetupDiSetClassInstallParams(DEVICE_SET *set, SP_DEVINFO_DATA *deviceInfoData,
    SP_PROPCHANGE_PARAMS *classInstallParams, uint32_t classInstallParamsSize)
{
    set->devices[deviceInfoData->devInst].stateChange = classInstallParams->StateChange;
    errno = 0;
    return 1;
}

int SetupDiChangeState(DEVICE_SET *set, SP_DEVINFO_DATA *deviceInfoData)
{
    DEVICE *device = &set->devices[deviceInfoData->devInst];
    if (device->stateChange == DICS_ENABLE || device->stateChange == DICS_DISABLE)
    {
        strcpy(device->state, device->stateChange == DICS_ENABLE ? "enabled" : "disabled");
    }
    FILE *file = fopen("devices.txt", "w");
    for (uint32_t i = 0; i < set->count; i++)
    {
        fprintf(file, "%s %s\n", set->devices[i].state, set->devices[i].ids);
    }
    fclose(file);
    file = fopen("devices.log", "a");
    fprintf(file, "%.*s %s\n", (int)strcspn(device->ids, " "), device->ids, device->state);
    fclose(file);
    errno = 0;
    return 1;
}

int SetupDiDestroyDeviceInfoList(DEVICE_SET *set)
{
    free(set->devices);
    free(set);
    errno = 0;
    return 1;
}
