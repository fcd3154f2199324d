/* Stand-in for ClientLib.dll, the USB key ("hard certificate") middleware that KPSUKeyClient calls through P/Invoke.
   It holds one key's data, read by client_Init from clientlib.txt beside this library (or the file named by
   CLIENTLIB_DATA, set before the process starts): the client and server certificate serials, "taxno.machine", the terminal number, the version
   bytes (hex) and a list of functions made to fail. A request is wrapped as its bytes XOR the client serial (cyclic)
   followed by their FNV-1a hash (4 bytes, little-endian). All functions return 0 on success. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define FAILED 0xFFFFFFFFu

static int inited, client_set, server_set;
static char client[64], server[64], taxno[40], terminal[20], fail[256];
static unsigned char version[16];

static void copy_value(char *dst, size_t size, const char *src)
{
    snprintf(dst, size, "%s", src);
    dst[strcspn(dst, "\r\n")] = 0;
}

static int fails(const char *name)
{
    char list[256], *token, *rest;
    strcpy(list, fail);
    for (token = strtok_r(list, ", ", &rest); token; token = strtok_r(NULL, ", ", &rest))
        if (strcmp(token, name) == 0)
            return 1;
    return 0;
}

static int read_data(void)
{
    char path[4096], line[512];
    const char *env = getenv("CLIENTLIB_DATA");
    Dl_info info;
    FILE *f;
    if (env && *env)
        snprintf(path, sizeof path, "%s", env);
    else {
        if (!dladdr((void *)read_data, &info) || !info.dli_fname)
            return 0;
        snprintf(path, sizeof path, "%s", info.dli_fname);
        char *slash = strrchr(path, '/');
        strcpy(slash ? slash + 1 : path, "clientlib.txt");
    }
    if (!(f = fopen(path, "r")))
        return 0;
    client[0] = server[0] = taxno[0] = terminal[0] = fail[0] = 0;
    memset(version, 0, sizeof version);
    while (fgets(line, sizeof line, f)) {
        char *value = strchr(line, '=');
        if (line[0] == '#' || !value)
            continue;
        *value++ = 0;
        if (!strcmp(line, "client")) copy_value(client, sizeof client, value);
        else if (!strcmp(line, "server")) copy_value(server, sizeof server, value);
        else if (!strcmp(line, "taxno")) copy_value(taxno, sizeof taxno, value);
        else if (!strcmp(line, "terminal")) copy_value(terminal, sizeof terminal, value);
        else if (!strcmp(line, "fail")) copy_value(fail, sizeof fail, value);
        else if (!strcmp(line, "version"))
            for (int i = 0; i < 16 && sscanf(value + 2 * i, "%2hhx", &version[i]) == 1; i++);
    }
    fclose(f);
    return 1;
}

uint32_t client_Init(void)
{
    inited = client_set = server_set = 0;
    if (!read_data() || fails("client_Init"))
        return FAILED;
    inited = 1;
    return 0;
}

uint32_t client_SetClientCer(const char *clientSerial)
{
    client_set = inited && !fails("client_SetClientCer") && clientSerial && !strcasecmp(clientSerial, client);
    return client_set ? 0 : FAILED;
}

uint32_t client_SetServerCer(const char *serverSerial)
{
    server_set = inited && !fails("client_SetServerCer") && serverSerial && !strcasecmp(serverSerial, server);
    return server_set ? 0 : FAILED;
}

/* The real library lets the user pick among the key's certificates; this key holds one pair. */
uint32_t client_SelectCer(uint8_t *clientSerial, uint8_t *serverSerial)
{
    if (!inited || fails("client_SelectCer"))
        return FAILED;
    snprintf((char *)clientSerial, 64, "%s", client);
    snprintf((char *)serverSerial, 64, "%s", server);
    client_set = server_set = 1;
    return 0;
}

uint32_t client_ClientVersion(uint8_t *clientVersion)
{
    if (!inited || fails("client_ClientVersion"))
        return FAILED;
    memcpy(clientVersion, version, sizeof version);
    return 0;
}

uint32_t client_TaxNumber(uint8_t *taxNumber, uint32_t *len)
{
    if (!client_set || fails("client_TaxNumber"))
        return FAILED;
    *len = (uint32_t)strlen(taxno);
    memcpy(taxNumber, taxno, *len);
    return 0;
}

uint32_t client_CertSerNum(uint8_t *serNum, uint8_t *cerType, uint8_t *userID)
{
    if (!client_set || fails("client_CertSerNum"))
        return FAILED;
    snprintf((char *)serNum, 20, "%.19s", client);
    snprintf((char *)cerType, 20, "%s", "client");
    snprintf((char *)userID, 20, "%s", terminal);
    return 0;
}

uint32_t client_IfPrivateKey(void)
{
    return client_set ? 0 : FAILED;
}

static uint32_t fnv1a(const uint8_t *data, uint32_t len)
{
    uint32_t hash = 2166136261u;
    for (uint32_t i = 0; i < len; i++)
        hash = (hash ^ data[i]) * 16777619u;
    return hash;
}

static void xor_serial(const uint8_t *in, uint32_t len, uint8_t *out)
{
    size_t n = strlen(client);
    for (uint32_t i = 0; i < len; i++)
        out[i] = in[i] ^ (n ? (uint8_t)client[i % n] : 0);
}

/* Two calls: with outputBuf NULL only the size is reported; otherwise *outputLen is the capacity. */
uint32_t client_GenerateBusinessRequest(const uint8_t *inputBuf, uint32_t inputLen, uint8_t *outputBuf, uint32_t *outputLen)
{
    if (!client_set || !server_set || fails("client_GenerateBusinessRequest")
        || (outputBuf && fails("client_GenerateBusinessRequest:out")))
        return FAILED;
    if (outputBuf) {
        if (*outputLen < inputLen + 4)
            return FAILED;
        uint32_t hash = fnv1a(inputBuf, inputLen);
        xor_serial(inputBuf, inputLen, outputBuf);
        for (int i = 0; i < 4; i++)
            outputBuf[inputLen + i] = (uint8_t)(hash >> (8 * i));
    }
    *outputLen = inputLen + 4;
    return 0;
}

/* The inverse of client_GenerateBusinessRequest: checks the hash and restores the bytes. */
uint32_t client_DecompositBusinessAnswer(const uint8_t *inputBuf, uint32_t inputLen, uint8_t *outputBuf, uint32_t *outputLen)
{
    if (!client_set || !server_set || inputLen < 4 || fails("client_DecompositBusinessAnswer"))
        return FAILED;
    if (outputBuf) {
        if (*outputLen < inputLen - 4)
            return FAILED;
        xor_serial(inputBuf, inputLen - 4, outputBuf);
        uint32_t hash = fnv1a(outputBuf, inputLen - 4);
        for (int i = 0; i < 4; i++)
            if (inputBuf[inputLen - 4 + i] != (uint8_t)(hash >> (8 * i)))
                return FAILED;
    }
    *outputLen = inputLen - 4;
    return 0;
}

uint32_t client_Finalize(void)
{
    int was = inited;
    inited = client_set = server_set = 0;
    return was && !fails("client_Finalize") ? 0 : FAILED;
}
