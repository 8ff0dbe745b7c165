/*
 * Stand-in for coredll.dll, the Windows CE system library, with the functions the program calls:
 * GetDeviceUniqueID and KernelIoControl (the device id, which here is this machine's id from
 * /etc/machine-id) and FormatMessage (the system's message text for an error code).
 * Built into libcoredll.so beside SollaVan.exe, where Mono finds it for DllImport("coredll.dll").
 * Strings come as UTF-8 (Mono's Ansi marshalling); error codes go to errno, which Mono hands on
 * to Marshal.GetLastWin32Error for SetLastError imports.
 */
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>

#define S_OK 0
#define E_FAIL ((int32_t)0x80004005)
#define HRESULT_INSUFFICIENT_BUFFER ((int32_t)0x8007007A)

#define ERROR_NOT_SUPPORTED 50
#define ERROR_INVALID_PARAMETER 87
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_MR_MID_NOT_FOUND 317

#define FORMAT_MESSAGE_FROM_SYSTEM 0x00001000
#define IOCTL_HAL_GET_DEVICEID 0x01010054
#define DEVICE_ID_HEADER 20 /* dwSize, dwPresetIDOffset, dwPresetIDBytes, dwPlatformIDOffset, dwPlatformIDBytes */

/* --- SHA-1 (FIPS 180-4) --- */

typedef struct
{
    uint32_t h[5];
    uint64_t length;
    unsigned char block[64];
    size_t used;
} sha1_ctx;

static uint32_t rol(uint32_t x, int n)
{
    return (x << n) | (x >> (32 - n));
}

static void sha1_block(sha1_ctx *c)
{
    uint32_t w[80], a = c->h[0], b = c->h[1], d = c->h[3], e = c->h[4], cc = c->h[2], f, k, t;
    int i;

    for (i = 0; i < 16; i++)
        w[i] = (uint32_t)c->block[4 * i] << 24 | (uint32_t)c->block[4 * i + 1] << 16
            | (uint32_t)c->block[4 * i + 2] << 8 | c->block[4 * i + 3];
    for (i = 16; i < 80; i++)
        w[i] = rol(w[i - 3] ^ w[i - 8] ^ w[i - 14] ^ w[i - 16], 1);
    for (i = 0; i < 80; i++)
    {
        if (i < 20) { f = (b & cc) | (~b & d); k = 0x5A827999; }
        else if (i < 40) { f = b ^ cc ^ d; k = 0x6ED9EBA1; }
        else if (i < 60) { f = (b & cc) | (b & d) | (cc & d); k = 0x8F1BBCDC; }
        else { f = b ^ cc ^ d; k = 0xCA62C1D6; }
        t = rol(a, 5) + f + e + k + w[i];
        e = d; d = cc; cc = rol(b, 30); b = a; a = t;
    }
    c->h[0] += a; c->h[1] += b; c->h[2] += cc; c->h[3] += d; c->h[4] += e;
    c->used = 0;
}

static void sha1_init(sha1_ctx *c)
{
    static const uint32_t init[5] = { 0x67452301, 0xEFCDAB89, 0x98BADCFE, 0x10325476, 0xC3D2E1F0 };
    memcpy(c->h, init, sizeof(init));
    c->length = 0;
    c->used = 0;
}

static void sha1_update(sha1_ctx *c, const unsigned char *p, size_t n)
{
    c->length += n;
    while (n--)
    {
        c->block[c->used++] = *p++;
        if (c->used == 64)
            sha1_block(c);
    }
}

static void sha1_final(sha1_ctx *c, unsigned char out[20])
{
    uint64_t bits = c->length * 8;
    int i;

    c->block[c->used++] = 0x80;
    if (c->used > 56)
    {
        memset(c->block + c->used, 0, 64 - c->used);
        sha1_block(c);
    }
    memset(c->block + c->used, 0, 56 - c->used);
    for (i = 0; i < 8; i++)
        c->block[56 + i] = (unsigned char)(bits >> (56 - 8 * i));
    sha1_block(c);
    for (i = 0; i < 20; i++)
        out[i] = (unsigned char)(c->h[i / 4] >> (24 - 8 * (i % 4)));
}

/* --- device id --- */

/* This machine's id (the 32 hex digits of machine-id(5)) into buf; returns its length, 0 if none. */
static size_t machine_id(char *buf, size_t size)
{
    FILE *f = fopen("/etc/machine-id", "r");
    size_t n = 0;

    if (f == NULL)
        f = fopen("/var/lib/dbus/machine-id", "r");
    if (f == NULL)
        return 0;
    if (fgets(buf, (int)size, f) != NULL)
        n = strcspn(buf, " \t\r\n");
    fclose(f);
    return n;
}

/* A 20-byte id of this machine and the application data given: SHA-1 over both. */
int32_t GetDeviceUniqueID(const unsigned char *pbApplicationData, int32_t cbApplicationData,
    int32_t dwDeviceIDVersion, unsigned char *pbDeviceIDOutput, uint32_t *pcbDeviceIDOutput)
{
    char id[64];
    size_t n = machine_id(id, sizeof(id));
    sha1_ctx c;

    if (*pcbDeviceIDOutput < 20)
    {
        *pcbDeviceIDOutput = 20;
        return HRESULT_INSUFFICIENT_BUFFER;
    }
    if (n == 0)
        return E_FAIL;
    sha1_init(&c);
    sha1_update(&c, (const unsigned char *)id, n);
    sha1_update(&c, pbApplicationData, (size_t)cbApplicationData);
    sha1_final(&c, pbDeviceIDOutput);
    *pcbDeviceIDOutput = 20;
    return S_OK;
}

/* Only IOCTL_HAL_GET_DEVICEID: a DEVICE_ID whose preset id is this machine's id, with no
   platform id. */
int32_t KernelIoControl(int32_t dwIoControlCode, void *lpInBuf, int32_t nInBufSize,
    unsigned char *lpOutBuf, int32_t nOutBufSize, int32_t *lpBytesReturned)
{
    char id[64];
    uint32_t header[5];
    size_t n;

    if (dwIoControlCode != IOCTL_HAL_GET_DEVICEID)
    {
        errno = ERROR_NOT_SUPPORTED;
        return 0;
    }
    n = machine_id(id, sizeof(id));
    header[0] = (uint32_t)(DEVICE_ID_HEADER + n);
    header[1] = DEVICE_ID_HEADER;
    header[2] = (uint32_t)n;
    header[3] = (uint32_t)(DEVICE_ID_HEADER + n);
    header[4] = 0;
    if (nOutBufSize < (int32_t)header[0])
    {
        if (nOutBufSize >= 4)
            memcpy(lpOutBuf, header, 4);
        errno = ERROR_INSUFFICIENT_BUFFER;
        return 0;
    }
    memset(lpOutBuf, 0, (size_t)nOutBufSize);
    memcpy(lpOutBuf, header, sizeof(header));
    memcpy(lpOutBuf + DEVICE_ID_HEADER, id, n);
    *lpBytesReturned = (int32_t)header[0];
    return 1;
}

/* --- messages --- */

/* The system's texts for the codes that the stand-ins report. */
static const struct
{
    uint32_t code;
    const char *text;
} messages[] =
{
    { 2, "The system cannot find the file specified." },
    { 3, "The system cannot find the path specified." },
    { 5, "Access is denied." },
    { 6, "The handle is invalid." },
    { 18, "There are no more files." },
    { 31, "A device attached to the system is not functioning." },
    { 50, "The request is not supported." },
    { 80, "The file exists." },
    { 87, "The parameter is incorrect." },
    { 122, "The data area passed to a system call is too small." },
};

/* FORMAT_MESSAGE_FROM_SYSTEM only: the code's text and CR LF into lpBuffer; returns its length. */
uint32_t FormatMessage(uint32_t dwFlags, const void *lpSource, uint32_t dwMessageId,
    uint32_t dwLanguageId, char *lpBuffer, uint32_t nSize, const char *Arguments)
{
    size_t i, n;

    if (!(dwFlags & FORMAT_MESSAGE_FROM_SYSTEM))
    {
        errno = ERROR_INVALID_PARAMETER;
        return 0;
    }
    for (i = 0; i < sizeof(messages) / sizeof(messages[0]); i++)
    {
        if (messages[i].code == dwMessageId)
        {
            n = strlen(messages[i].text) + 2;
            if (n + 1 > nSize)
            {
                errno = ERROR_INSUFFICIENT_BUFFER;
                return 0;
            }
            snprintf(lpBuffer, nSize, "%s\r\n", messages[i].text);
            return (uint32_t)n;
        }
    }
    errno = ERROR_MR_MID_NOT_FOUND;
    return 0;
}
