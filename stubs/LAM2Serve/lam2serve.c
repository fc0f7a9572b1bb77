/* Stand-in for the LAM2Serve service and the LAM2 board behind it, for the commands that
 * src/LAM2Common/LAM2.cs sends. Listens on TCP port 8377 on all local addresses; one
 * NUL-terminated text command per connection, one reply, then the connection is closed.
 * Replies: a parameter as "0x" and 8 hex digits plus NUL (11 bytes); memory as "0xNN" per byte,
 * space-separated, the last one followed by NUL (5 bytes a byte); "OK" plus NUL for accepted
 * writes; "Error" plus NUL otherwise. Everything written is kept and reads back.
 * The board starts in application mode (image type 1 at 0x20000000). The jump to the bootloader
 * needs auth status 0x22; flash erase, write and commit need flash access 0x72 in the bootloader.
 * Each opens when the challenge, XORed with the low byte of the serial field's byte sum, is
 * written back; a reset (boot control 0x7e picks the mode) closes both.
 * What the board measures comes from the environment:
 *   STUB_LAM2_TSA  six TSA base levels in volts, comma-separated; each result is its level times
 *                  its trim (channel i uses trim i + 2), default 0.7688,0.7688,0.763,0.7629,0.5,0.5
 *   STUB_LAM2_DVM  four DVM readings for the button channels 1 to 4, default 2000,2000,2000,2000
 *   STUB_LAM2_OED  six OED results, default 1,1,1,1,1,1
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <signal.h>
#include <unistd.h>
#include <netinet/in.h>
#include <sys/socket.h>

#define FLASH_SIZE 0x100000

static unsigned char flash[FLASH_SIZE];
static struct { unsigned base; unsigned char b[256]; } blk[4096];
static int nblk;
static unsigned char spare;
static unsigned param[256], app[256];
static float trim[256], tsa[6], oed[6], dvm[4];
static int mode = 1; /* image type: 1 application, 0 bootloader */
static char out[8192];

/* Byte of the board's memory at address a (zero until written). */
static unsigned char *mem(unsigned a)
{
    int i;
    for (i = 0; i < nblk; i++)
        if (blk[i].base == (a & ~0xffu))
            return &blk[i].b[a & 0xff];
    if (nblk == 4096)
        return &spare;
    blk[nblk].base = a & ~0xffu;
    return &blk[nblk++].b[a & 0xff];
}

static void put_float(unsigned a, float f)
{
    unsigned v, k;
    memcpy(&v, &f, 4);
    for (k = 0; k < 4; k++)
        *mem(a + k) = (unsigned char)(v >> (8 * k));
}

static void env_floats(const char *name, float *f, int n, const char *def)
{
    const char *s = getenv(name);
    char *e;
    int i;
    if (s == NULL)
        s = def;
    for (i = 0; i < n; i++, s = e + (*e == ',')) {
        f[i] = strtof(s, &e);
        if (e == s)
            break;
    }
}

static void set_mode(int m)
{
    mode = m;
    *mem(0x20000000) = (unsigned char)m;
    param[0x22] = param[0x72] = 0; /* a reboot closes both authentications */
}

/* The response is accepted when it is the challenge XORed with the low byte of the sum of
 * the serial-number field's bytes up to the first zero. */
static unsigned auth(unsigned challenge, unsigned field, unsigned response)
{
    unsigned k, key = 0;
    for (k = 0; k < 128 && *mem(field + k); k++)
        key += *mem(field + k);
    for (k = 0; k < 16; k++)
        if (*mem(response + k) != (*mem(challenge + k) ^ (key & 0xff)))
            return 0;
    return 1;
}

/* n bytes from address a of flash (fl) or memory, as "0xNN" each. */
static int bytes(unsigned a, unsigned n, int fl)
{
    unsigned k;
    if (n == 0 || n > sizeof out / 5)
        return sprintf(out, "Error") + 1;
    for (k = 0; k < n; k++)
        sprintf(out + 5 * k, "0x%02X ", fl ? flash[a + k] : *mem(a + k));
    out[5 * n - 1] = 0;
    return 5 * n;
}

static int ok(int cond)
{
    return sprintf(out, cond ? "OK" : "Error") + 1;
}

/* Handles one command in place and leaves its reply in out; returns the reply length. */
static int command(char *c)
{
    char *t[400];
    int n = 0, i;
    unsigned model, id, a, v, k;
    float f;

    for (t[n] = strtok(c, " "); t[n] && n < 399; t[++n] = strtok(NULL, " "))
        ;
    if (n == 0)
        return ok(0);
    if (strcmp(t[0], "reset") == 0) {
        set_mode(param[0x7e] ? 1 : 0);
        return ok(1);
    }
    if (strcmp(t[0], "app.param.set") == 0 && n >= 3) {
        id = strtoul(t[1], NULL, 0) & 0xff;
        app[id] = strtoul(t[2], NULL, 0);
        if (id == 0xE3) /* OED test: its six results appear at 0xE6000000 */
            for (i = 0; i < 6; i++)
                put_float(0xE6000000u + 4 * i, oed[i]);
        return ok(1);
    }
    if (strcmp(t[0], "sys.flash.read") == 0) { /* bootloader only; bare, the byte at 0 */
        a = n > 1 ? strtoul(t[1], NULL, 0) : 0;
        k = n > 2 ? strtoul(t[2], NULL, 0) : 1;
        if (mode != 0 || a >= FLASH_SIZE || k > FLASH_SIZE - a)
            return ok(0);
        return bytes(a, k, 1);
    }
    if (strcmp(t[0], "sys.flash.write") == 0 && n >= 2) { /* bits only clear, as on flash */
        a = strtoul(t[1], NULL, 0);
        if (mode != 0 || param[0x72] != 1 || a >= FLASH_SIZE || (unsigned)(n - 2) > FLASH_SIZE - a)
            return ok(0);
        for (i = 2; i < n; i++)
            flash[a + i - 2] &= (unsigned char)strtoul(t[i], NULL, 0);
        return ok(1);
    }
    if (n < 3)
        return ok(0);
    model = strtoul(t[1], NULL, 0);
    if (model != 0x40 && model != 0x41)
        return ok(0);
    id = strtoul(t[2], NULL, 0);
    if (strcmp(t[0], "direct.param.get") == 0) {
        id &= 0xff;
        if (id == 0x53 && param[0x53] && --param[0x53] == 0) /* busy for one poll, then done */
            for (i = 0; i < 6; i++)
                put_float(0x54000000u | (unsigned)i << 16, tsa[i] * trim[i + 2]);
        v = param[id];
        if (id == 0x32)
            v = param[0x31] >= 1 && param[0x31] <= 4 ? (unsigned)dvm[param[0x31] - 1] : 0;
        if (id == 0x5f)
            memcpy(&v, &trim[param[0x5e] & 0xff], 4);
        return sprintf(out, "0x%08X", v) + 1;
    }
    if (strcmp(t[0], "direct.param.set") == 0 && n >= 4) {
        id &= 0xff;
        v = strtoul(t[3], NULL, 0);
        if (id == 0x76) { /* erase one 4 KB sector */
            a = v * 4096;
            if (mode != 0 || param[0x72] != 1 || a >= FLASH_SIZE)
                return ok(0);
            memset(flash + a, 0xff, 4096);
        }
        if (id == 0x5f) {
            memcpy(&f, &v, 4);
            trim[param[0x5e] & 0xff] = f;
        }
        param[id] = id == 0x53 && v ? 2 : v;
        return ok(1);
    }
    if (strcmp(t[0], "sys.direct.read") == 0 && n >= 4) {
        if (id == 0x23000000 || id == 0x73000000) /* a new challenge each time */
            for (k = 0; k < 16; k++)
                *mem(id + k) = (unsigned char)rand();
        return bytes(id, strtoul(t[3], NULL, 0), 0);
    }
    if (strcmp(t[0], "sys.direct.write") == 0) {
        if (id == 0x25000000) { /* jump to bootloader, only once authenticated */
            if (param[0x22] != 1)
                return ok(0);
            set_mode(0);
            return ok(1);
        }
        if ((id >> 24) == 0x79 && (mode != 0 || param[0x72] != 1)) /* flash commit */
            return ok(0);
        for (i = 3; i < n; i++)
            *mem(id + i - 3) = (unsigned char)strtoul(t[i], NULL, 0);
        if (id == 0x24000000)
            param[0x22] = auth(0x23000000, 0x16000000, 0x24000000);
        if (id == 0x74000000)
            param[0x72] = auth(0x73000000, 0x03000000, 0x74000000);
        return ok(1);
    }
    return ok(0);
}

int main(void)
{
    struct sockaddr_in sa;
    static char c[65536];
    int s, fd, len, r, i, one = 1;

    for (i = 0; i < 256; i++)
        trim[i] = 1;
    env_floats("STUB_LAM2_TSA", tsa, 6, "0.7688,0.7688,0.763,0.7629,0.5,0.5");
    env_floats("STUB_LAM2_DVM", dvm, 4, "2000,2000,2000,2000");
    env_floats("STUB_LAM2_OED", oed, 6, "1,1,1,1,1,1");
    param[0x7e] = 1;
    set_mode(1);
    srand((unsigned)time(NULL) ^ (unsigned)getpid());
    signal(SIGPIPE, SIG_IGN);

    s = socket(AF_INET, SOCK_STREAM, 0);
    setsockopt(s, SOL_SOCKET, SO_REUSEADDR, &one, sizeof one);
    memset(&sa, 0, sizeof sa);
    sa.sin_family = AF_INET;
    sa.sin_port = htons(8377);
    sa.sin_addr.s_addr = htonl(INADDR_ANY);
    if (bind(s, (struct sockaddr *)&sa, sizeof sa) < 0 || listen(s, 16) < 0) {
        perror("LAM2Serve: port 8377");
        return 1;
    }
    for (;;) {
        fd = accept(s, NULL, NULL);
        if (fd < 0)
            continue;
        len = 0;
        while (len < (int)sizeof c - 1 && (r = recv(fd, c + len, sizeof c - 1 - len, 0)) > 0)
            if (memchr(c + (len += r) - r, 0, r))
                break;
        if (len > 0) {
            c[len] = 0;
            send(fd, out, command(c), 0);
        }
        shutdown(fd, SHUT_WR);
        close(fd);
    }
}
