/* Stand-in for Windows ole32.dll's CoCreateInstance under Mono on Linux (Mono's System.__ComObject calls it).
   The host registers a COM object per CLSID with RegisterClassObject (handing over its reference); CoCreateInstance
   hands that object out through QueryInterface. An unregistered CLSID gives REGDB_E_CLASSNOTREG.
   Mapped in through a dllmap in the config given by MONO_CONFIG (ole32.config, made by ScannerStandIn.csproj). */
#include <string.h>

typedef struct Unknown Unknown;
typedef struct
{
    int (*QueryInterface)(Unknown *self, const void *iid, void **result);
} UnknownVtbl;
struct Unknown { UnknownVtbl *vtbl; };

#define MAX_CLASSES 16
static unsigned char classIds[MAX_CLASSES][16];
static Unknown *objects[MAX_CLASSES];
static int count;

int RegisterClassObject(const unsigned char *clsid, Unknown *object)
{
    if (count == MAX_CLASSES)
        return 0x8007000E; /* E_OUTOFMEMORY */
    memcpy(classIds[count], clsid, 16);
    objects[count++] = object;
    return 0;
}

int CoCreateInstance(const unsigned char *clsid, void *outer, unsigned context, const void *iid, void **result)
{
    int i;
    for (i = 0; i < count; i++)
        if (memcmp(classIds[i], clsid, 16) == 0)
            return objects[i]->vtbl->QueryInterface(objects[i], iid, result);
    *result = 0;
    return 0x80040154; /* REGDB_E_CLASSNOTREG */
}
