/*
 * Stand-in for the vendor's hostapi_vmi DLL that GARRILIX.HOSTAPI calls (DLL\hostapi_vmi).
 * It plays the wireless units plugged in by USB serial: STUB_HOSTAPI_UNITS lists
 * their serials (the first a transmitter, the next a receiver, and so on), read at the first
 * AvDllInitialize. Each unit keeps its IDs, MAC state, channel, charger and memory for the life
 * of the process, across AvDllInitialize/AvDllShutdown, as real units do.
 * Enum values and struct layouts match src/GARRILIX/HOSTAPITypes.cs.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

enum { Status_SUCCESS = 0, Status_FAILURE = 1, Status_HID_TIMEOUT = 2 };
enum { DeviceMatchBits_Serial = 0x01 };
enum { RfAntennaDiversity_Main = 0, RfAntennaDiversity_Second = 1 };
enum { CmdCode_Pair = 0x40, CmdCode_Write_MAC_Dynamic_File = 0x6A };
enum { MacCtxtState_Idle = 1, MacCtxtState_Pair = 2, MacCtxtState_Active = 4 };

typedef struct { int devtype; uint32_t serial; } DeviceMatchData;
#pragma pack(push, 1)
typedef struct { uint8_t battState, chargeState; int16_t vbat, pidac; uint8_t pidac_mult; int16_t vterm; } BattStatsBuf;
#pragma pack(pop)
typedef struct { uint8_t opcode, arguments[3], extendedBuffer[20]; } Command;

#define MAX_UNITS 8
typedef struct
{
    uint32_t serial, devId, arbId, newDevId, newArbId;
    int newDev, newArb, open, powered, charging;
    uint8_t mac, channel;
    uint8_t mem[0x10000 + 256];
} Unit;

static Unit units[MAX_UNITS];
static int nunits = -1, initialized;

static long env(const char *name, long def)
{
    const char *s = getenv(name);
    return s && *s ? strtol(s, NULL, 0) : def;
}

/* Channel a unit settles on when it chooses its own (dynamic) channel. */
static uint8_t dynamic_channel(void) { return (uint8_t)env("STUB_HOSTAPI_CHANNEL", 9); }

static void load_units(void)
{
    const char *s = getenv("STUB_HOSTAPI_UNITS");
    char *end;
    if (nunits >= 0)
        return;
    if (!s || !*s)
        s = "1001,1002,1003,1004";
    for (nunits = 0; nunits < MAX_UNITS && *s; s = *end ? end + 1 : end)
    {
        Unit *u = &units[nunits++];
        u->serial = (uint32_t)strtoul(s, &end, 0);
        u->devId = 0x10000000 + u->serial;   /* factory device ID */
        u->mac = MacCtxtState_Idle;
        u->channel = dynamic_channel();
        u->powered = 1;
    }
}

static Unit *unit(int handle)
{
    if (!initialized || handle < 1 || handle > nunits || !units[handle - 1].open)
        return NULL;
    return &units[handle - 1];
}
#define UNIT Unit *u = unit(handle); if (!u) return Status_FAILURE

/* A unit in Pair links with a unit of the other role in Pair on the same channel; the receiver
 * takes the transmitter's ID as its paired arbiter. */
static void link(Unit *u)
{
    int i, me = (int)(u - units);
    for (i = 0; i < nunits && u->mac == MacCtxtState_Pair; i++)
    {
        Unit *v = &units[i];
        if ((i - me) % 2 == 0 || v->mac != MacCtxtState_Pair || v->channel != u->channel)
            continue;
        u->mac = v->mac = MacCtxtState_Active;
        if (me % 2)
            u->arbId = v->devId;
        else
            v->arbId = u->devId;
    }
}

static void commit(Unit *u)
{
    if (u->newDev)
        u->devId = u->newDevId;
    if (u->newArb)
        u->arbId = u->newArbId;
    u->newDev = u->newArb = 0;
}

static int run(Unit *u, const Command *c)
{
    if (c->opcode == CmdCode_Pair)
    {
        u->mac = MacCtxtState_Pair;
        link(u);
    }
    else if (c->opcode == CmdCode_Write_MAC_Dynamic_File)
        commit(u);
    else
        return Status_FAILURE;
    return Status_SUCCESS;
}

int AvDllInitialize(void) { load_units(); initialized = 1; return Status_SUCCESS; }

int AvDllShutdown(void)
{
    int i;
    if (!initialized)
        return Status_FAILURE;
    for (i = 0; i < nunits; i++)
        units[i].open = 0;
    initialized = 0;
    return Status_SUCCESS;
}

int AvDllListDevices(int dev, int count, uint16_t *devices, uint32_t *unique_ids)
{
    int i;
    if (!initialized)
        return Status_FAILURE;
    for (i = 0; i < count && i < nunits; i++)
    {
        devices[i] = (uint16_t)i;
        unique_ids[i] = units[i].serial;
    }
    return Status_SUCCESS;
}

int AvDllFindDevice(int bitmask, DeviceMatchData *pMatch, int *pResult)
{
    int i;
    for (i = 0; initialized && i < nunits; i++)
        if (!(bitmask & DeviceMatchBits_Serial) || units[i].serial == pMatch->serial)
        {
            *pResult = i;
            return Status_SUCCESS;
        }
    return Status_FAILURE;
}

int AvDllOpenDevice(DeviceMatchData *pMatch, int index, int *pId)
{
    if (!initialized || index < 0 || index >= nunits)
        return Status_FAILURE;
    units[index].open = 1;
    *pId = index + 1;
    return Status_SUCCESS;
}

int AvDllCloseHandle(int handle) { UNIT; u->open = 0; return Status_SUCCESS; }

int systemDeviceIdGet(int handle, uint32_t *pDevID, uint32_t *pNodeID)
{
    UNIT;
    *pDevID = u->devId;
    *pNodeID = (uint32_t)(u - units);
    return Status_SUCCESS;
}

int systemDeviceIdSet(int handle, uint32_t *pDevId) { UNIT; u->newDevId = *pDevId; u->newDev = 1; return Status_SUCCESS; }
int systemPairedArbDeviceIdSet(int handle, uint32_t *p) { UNIT; u->newArbId = *p; u->newArb = 1; return Status_SUCCESS; }
int systemDeviceIdsCommit(int handle) { UNIT; commit(u); return Status_SUCCESS; }
int systemPairedArbDeviceIdGet(int handle, uint32_t *p) { UNIT; *p = u->arbId; return Status_SUCCESS; }

/* A reset drops the IDs that were set but not committed. */
int systemReset(int handle) { UNIT; u->newDev = u->newArb = 0; return Status_SUCCESS; }
int systemPowerOn(int handle) { UNIT; u->powered = 1; return Status_SUCCESS; }
int systemPowerOff(int handle) { UNIT; u->powered = 0; return Status_SUCCESS; }
int systemPair(int handle) { UNIT; u->mac = MacCtxtState_Pair; link(u); return Status_SUCCESS; }

int systemVersionAppNameGet(int handle, char *pVersion, char *pAppName)
{
    const char *v = getenv("STUB_HOSTAPI_VERSION");
    UNIT;
    snprintf(pVersion, 32, "%s", v && *v ? v : "1.0.0 (build 1)");
    snprintf(pAppName, 96, "%s", (u - units) % 2 ? "receiver" : "transmitter");
    return Status_SUCCESS;
}

int rfGetCurrentChannel(int handle, uint8_t *pChannel) { UNIT; *pChannel = u->channel; return Status_SUCCESS; }
int rfFixedChannelSetup(int handle, uint8_t channel) { UNIT; u->channel = channel; return Status_SUCCESS; }
int rfDynamicChannelSetup(int handle) { UNIT; u->channel = dynamic_channel(); return Status_SUCCESS; }

/* Antenna, TX power and continuous transmit are RF registers in the unit's memory. */
int rfAntennaDiversitySetup(int handle, int antenna)
{
    UNIT;
    u->mem[0xF3CA] = antenna == RfAntennaDiversity_Main ? 0x80 : antenna == RfAntennaDiversity_Second ? 0x81 : 0;
    return Status_SUCCESS;
}

int rfSetTxPower(int handle, uint8_t power) { UNIT; u->mem[0xF3D3] = power > 31 ? 31 : power; return Status_SUCCESS; }

int rfContinuousTransmitEnable(int handle, uint8_t modulation)
{
    static const uint16_t addr[] = { 0xF4B0, 0xF402, 0xF403, 0xF401, 0xF404, 0xF406, 0xF3CB, 0xF40B };
    static const uint8_t val[] = { 0x42, 0x00, 0x00, 0x20, 0x80, 0x81, 0x90, 0xFF };
    int i;
    UNIT;
    for (i = 0; i < 8; i++)
        u->mem[addr[i]] = val[i];
    if (modulation)
        u->mem[0xF010] = 0x00;
    else
    {
        u->mem[0xF012] = u->mem[0xF013] = 0xFF;
        u->mem[0xF010] = 0x0A;
    }
    return Status_SUCCESS;
}

int MemoryPeek(int handle, uint16_t addr, uint8_t length, uint8_t *buffer) { UNIT; memcpy(buffer, u->mem + addr, length); return Status_SUCCESS; }
int MemoryPoke(int handle, uint16_t addr, uint8_t length, uint8_t *buffer) { UNIT; memcpy(u->mem + addr, buffer, length); return Status_SUCCESS; }

int macGetLinkStatus(int handle, uint8_t *pStatus) { UNIT; *pStatus = u->mac == MacCtxtState_Active; return Status_SUCCESS; }
int macGetMACState(int handle, uint8_t *pState) { UNIT; *pState = u->mac; return Status_SUCCESS; }

/* The battery manager of a powered-off unit does not answer. */
int batmanStopCharger(int handle, uint8_t nodeIds) { UNIT; if (!u->powered) return Status_HID_TIMEOUT; u->charging = 0; return Status_SUCCESS; }
int batmanStartCharger(int handle, uint8_t nodeIds) { UNIT; if (!u->powered) return Status_HID_TIMEOUT; u->charging = 1; return Status_SUCCESS; }

int batmanGetBattState(int handle, uint8_t nodeIds, BattStatsBuf *p)
{
    UNIT;
    if (!u->powered)
        return Status_HID_TIMEOUT;
    memset(p, 0, sizeof *p);
    p->battState = u->charging ? 5 : 3;   /* BattState_Charge or BattState_Idle */
    p->chargeState = (uint8_t)u->charging;
    p->vbat = (int16_t)env("STUB_HOSTAPI_VBAT", 3800);
    return Status_SUCCESS;
}

int commandSend(int handle, Command *pCommand) { UNIT; return run(u, pCommand); }

/* The response carries the opcode back and the command's status in its first argument. */
int commandSendAndGetResponse(int handle, Command *pCommand, Command *pResponse)
{
    int st;
    UNIT;
    st = run(u, pCommand);
    memset(pResponse, 0, sizeof *pResponse);
    pResponse->opcode = pCommand->opcode;
    pResponse->arguments[0] = (uint8_t)st;
    return st;
}
