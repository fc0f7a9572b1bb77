/*
 * Stand-in for the Windows HID stack: the setupapi.dll, hid.dll, kernel32.dll and user32.dll
 * entry points PellaVik's HIDDevice and device notifier call (mapped in RenneVel.dll.config).
 *
 * It shows one USB HID unit whose vendor and product IDs come from STUB_HID_VID and
 * STUB_HID_PID (hex); while either is unset there is no unit, enumeration finds nothing and
 * I/O on an opened unit fails as on a pulled-out device. The unit keeps the last report
 * written to it (feature report, output report or WriteFile) and gives it back on every read.
 * After the AVR firmware version query it puts the version from STUB_HID_VERSION
 * (major.minor.release.build, default 1.0.0.0) into the four bytes after the query's own.
 * Device notifications register fine but none is ever sent, and DestroyWindow does nothing.
 */
#include <errno.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_NO_MORE_ITEMS 259
#define ERROR_DEVICE_NOT_CONNECTED 1167
#define WAIT_TIMEOUT 0x102
#define REPORT_LENGTH 65

typedef struct { unsigned int d1; unsigned short d2, d3; unsigned char d4[8]; } GUID;
typedef struct { int cbSize; GUID InterfaceClassGuid; int Flags; void *Reserved; } SP_DEVICE_INTERFACE_DATA;

static const GUID hid_guid = { 0x4d1e55b2, 0xf16f, 0x11cf, { 0x88, 0xcb, 0x00, 0x11, 0x11, 0x00, 0x00, 0x30 } };
/* Far above any file descriptor, so Mono closing the SafeFileHandle finds nothing to close. */
static void *const unit_handle = (void *)0x48494400;
static int device_info_set;
static unsigned char report[REPORT_LENGTH];

static int unit_path(char *path, size_t size)
{
    const char *vid = getenv("STUB_HID_VID"), *pid = getenv("STUB_HID_PID");
    if (!vid || !*vid || !pid || !*pid)
        return 0;
    snprintf(path, size, "\\\\?\\hid#vid_%04lx&pid_%04lx#stub#{4d1e55b2-f16f-11cf-88cb-001111000030}",
             strtoul(vid, NULL, 16), strtoul(pid, NULL, 16));
    return 1;
}

static int unit_ok(void *handle)
{
    char path[128];
    if (handle == unit_handle && unit_path(path, sizeof path))
        return 1;
    errno = ERROR_DEVICE_NOT_CONNECTED;
    return 0;
}

/* payload: where the command starts (after the report ID byte of an output report) */
static int keep(void *handle, const unsigned char *buf, int len, int payload)
{
    static const unsigned char version_query[10] = { 0xFF, 0x0A, 0x00, 0xFD, 0, 0x07, 0x00, 0x05, 0x02, 0x05 };
    unsigned v[4] = { 1, 0, 0, 0 };
    const char *version = getenv("STUB_HID_VERSION");
    int i, is_query = 1;

    if (!unit_ok(handle))
        return 0;
    memset(report, 0, sizeof report);
    memcpy(report, buf, len < REPORT_LENGTH ? len : REPORT_LENGTH);
    for (i = 0; i < 10; i++)   /* byte 4 is the sender's module ID */
        if (i != 4 && report[payload + i] != version_query[i])
            is_query = 0;
    if (is_query) {
        if (version)
            sscanf(version, "%u.%u.%u.%u", &v[0], &v[1], &v[2], &v[3]);
        for (i = 0; i < 4; i++)
            report[payload + 10 + i] = (unsigned char)v[i];
    }
    return 1;
}

static int give(void *handle, unsigned char *buf, int len)
{
    if (!unit_ok(handle))
        return 0;
    memcpy(buf, report, len < REPORT_LENGTH ? len : REPORT_LENGTH);
    return 1;
}

/* setupapi.dll */
void *SetupDiGetClassDevsA(const GUID *guid, void *enumerator, void *parent, int flags)
{
    return &device_info_set;
}

int SetupDiDestroyDeviceInfoList(void *set) { return 1; }

int SetupDiEnumDeviceInterfaces(void *set, void *info, const GUID *guid, int index, SP_DEVICE_INTERFACE_DATA *data)
{
    char path[128];
    if (index != 0 || !unit_path(path, sizeof path)) {
        errno = ERROR_NO_MORE_ITEMS;
        return 0;
    }
    data->InterfaceClassGuid = hid_guid;
    data->Flags = 1;
    return 1;
}

/* The detail is cbSize (4 bytes) and then the path, in ANSI as Mono reads it. */
int SetupDiGetDeviceInterfaceDetailA(void *set, SP_DEVICE_INTERFACE_DATA *data, char *detail, int size,
                                     int *required, void *info)
{
    char path[128] = "";
    int need;
    unit_path(path, sizeof path);
    need = 4 + (int)strlen(path) + 1;
    if (required)
        *required = need;
    if (!detail || size < need) {
        errno = ERROR_INSUFFICIENT_BUFFER;
        return 0;
    }
    strcpy(detail + 4, path);
    return 1;
}

/* hid.dll */
void HidD_GetHidGuid(GUID *guid) { *guid = hid_guid; }
int HidD_SetFeature(void *h, const unsigned char *buf, int len) { return keep(h, buf, len, 0); }
int HidD_GetFeature(void *h, unsigned char *buf, int len) { return give(h, buf, len); }
int HidD_SetOutputReport(void *h, const unsigned char *buf, int len) { return keep(h, buf, len, 1); }
int HidD_GetInputReport(void *h, unsigned char *buf, int len) { return give(h, buf, len); }

/* kernel32.dll */
void *CreateFileA(const char *name, unsigned access, unsigned share, void *security, unsigned disposition,
                  int flags, int template_file)
{
    char path[128];
    if (unit_path(path, sizeof path) && strcasecmp(name, path) == 0)
        return unit_handle;
    errno = ERROR_FILE_NOT_FOUND;
    return (void *)-1;
}

void *CreateEventA(void *security, int manual_reset, int initial_state, const char *name)
{
    return calloc(1, 16);
}

int CloseHandle(void *h)
{
    free(h);
    return 1;
}

int WriteFile(void *h, const unsigned char *buf, int len, int *written, void *overlapped)
{
    if (!keep(h, buf, len, 1))
        return 0;
    *written = len;
    return 1;
}

/* Reads complete at once; a failed read is then waited on, and that wait times out. */
int ReadFile(void *h, unsigned char *buf, int len, int *read, void *overlapped)
{
    if (!give(h, buf, len))
        return 0;
    *read = len < REPORT_LENGTH ? len : REPORT_LENGTH;
    return 1;
}

int WaitForSingleObject(void *h, int ms) { return WAIT_TIMEOUT; }
int CancelIo(void *h) { return 1; }

int GetOverlappedResult(void *h, void *overlapped, int *transferred, int wait)
{
    *transferred = REPORT_LENGTH;
    return 1;
}

/* user32.dll */
void *RegisterDeviceNotificationA(void *recipient, void *filter, int flags) { return &device_info_set; }
int UnregisterDeviceNotification(void *handle) { return 1; }
/* Mono's own hidden window is left alone (unmapped) until the process ends. */
int DestroyWindow(void *hwnd) { return 1; }
