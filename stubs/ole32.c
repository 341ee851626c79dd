/* Stand-in for the class registry of Windows' COM runtime (ole32.dll), which these machines lack.
 * It holds just the two functions that Mono's COM interop and the stand-in server call: a server
 * registers its class factory under a CLSID, and CoCreateInstance asks that factory for an object.
 * Classes are known only inside this process, for as long as it runs. */
#include <stdint.h>
#include <string.h>

typedef int32_t HRESULT;
typedef struct { uint32_t data1; uint16_t data2, data3; uint8_t data4[8]; } GUID;

typedef struct ClassFactory ClassFactory;
struct ClassFactory
{
    const struct
    {
        HRESULT (*QueryInterface)(ClassFactory *self, const GUID *riid, void **ppv);
        uint32_t (*AddRef)(ClassFactory *self);
        uint32_t (*Release)(ClassFactory *self);
        HRESULT (*CreateInstance)(ClassFactory *self, void *pUnkOuter, const GUID *riid, void **ppv);
        HRESULT (*LockServer)(ClassFactory *self, int fLock);
    } *vtbl;
};

#define S_OK 0
#define E_OUTOFMEMORY ((HRESULT)0x8007000E)
#define REGDB_E_CLASSNOTREG ((HRESULT)0x80040154)
#define MAX_CLASSES 64

static const GUID IID_IClassFactory = { 0x00000001, 0x0000, 0x0000, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };
static GUID classes[MAX_CLASSES];
static ClassFactory *factories[MAX_CLASSES];
static int class_count;

HRESULT CoRegisterClassObject(const GUID *rclsid, ClassFactory *pUnk, uint32_t dwClsContext, uint32_t flags, uint32_t *lpdwRegister)
{
    ClassFactory *factory;
    HRESULT hr;
    if (class_count == MAX_CLASSES)
        return E_OUTOFMEMORY;
    hr = pUnk->vtbl->QueryInterface(pUnk, &IID_IClassFactory, (void **) &factory);
    if (hr != S_OK)
        return hr;
    classes[class_count] = *rclsid;
    factories[class_count] = factory;
    *lpdwRegister = (uint32_t) ++class_count;
    return S_OK;
}

HRESULT CoCreateInstance(const GUID *rclsid, void *pUnkOuter, uint32_t dwClsContext, const GUID *riid, void **ppv)
{
    /* The newest registration of a class is the one that answers. */
    for (int i = class_count - 1; i >= 0; i--)
        if (memcmp(&classes[i], rclsid, sizeof(GUID)) == 0)
            return factories[i]->vtbl->CreateInstance(factories[i], pUnkOuter, riid, ppv);
    *ppv = NULL;
    return REGDB_E_CLASSNOTREG;
}
