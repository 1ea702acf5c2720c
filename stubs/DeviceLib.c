/*
 * Stand-in for the vendor's device library DeviceLib and for the devices behind it, used by the
 * tests on Linux. It exports the three functions that EvveTia.Utility.DeviceInterface imports, and
 * SetDevice, which only the tests call to plug or unplug a simulated device.
 *
 * A command id below 0x80 stores its parameter bytes in the device under that id; an id of 0x80
 * or more copies the bytes stored under (id & 0x7F) into the reply. Every command answers the
 * device's status (0x02 success).
 */
#include <stddef.h>
#include <string.h>

#define MAX_DEVICES 8
#define MAX_COMMANDS 0x80
#define MAX_PARAMETERS 80

struct device
{
    unsigned int vid;
    unsigned int pid;
    int plugged;
    int status;
    unsigned char stored[MAX_COMMANDS][MAX_PARAMETERS];
};

static struct device devices[MAX_DEVICES];
static int device_count;

static struct device *find_device(unsigned int vid, unsigned int pid)
{
    for (int i = 0; i < device_count; i++)
    {
        if (devices[i].vid == vid && devices[i].pid == pid)
        {
            return &devices[i];
        }
    }
    return NULL;
}

/* Plugs (plugged != 0) or unplugs a device; a plugged device starts with nothing stored. */
void SetDevice(unsigned int vid, unsigned int pid, int plugged, int status)
{
    struct device *dev = find_device(vid, pid);
    if (dev == NULL)
    {
        if (device_count == MAX_DEVICES)
        {
            return;
        }
        dev = &devices[device_count++];
        dev->vid = vid;
        dev->pid = pid;
    }
    dev->plugged = plugged;
    dev->status = status;
    memset(dev->stored, 0, sizeof(dev->stored));
}

void *OpenDev(unsigned int vid, unsigned int pid, int usagePage, int usage, int interfaceNumber,
              int reportLength, int reportId, int flags)
{
    struct device *dev = find_device(vid, pid);
    return dev != NULL && dev->plugged ? dev : NULL;
}

int SendCommand(void *handle, unsigned char transactionId, unsigned char commandClass,
                unsigned char commandId, unsigned char protocolType, unsigned char remainingPackets,
                unsigned char parameterLength, int retries, int waitMs,
                const unsigned char *parameters, unsigned char *reply)
{
    struct device *dev = handle;
    size_t length = parameterLength < MAX_PARAMETERS ? parameterLength : MAX_PARAMETERS;
    if (commandId < MAX_COMMANDS)
    {
        memcpy(dev->stored[commandId], parameters, length);
    }
    else
    {
        memcpy(reply, dev->stored[commandId & 0x7F], length);
    }
    return dev->status;
}

int IsExist(unsigned int vid, unsigned int pid, const char *devicePath, int interfaceCount)
{
    struct device *dev = find_device(vid, pid);
    return dev != NULL && dev->plugged;
}
