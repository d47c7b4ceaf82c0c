/*
 * Stand-in for the native host's exported functions (the program's "Muse.exe", the script engine's
 * "adbeape.dll" and the widget toolkit's "adobeowl.dll"). Each export is a jump through a pointer that the
 * managed host stand-in installs with HostSetExport, so the managed callers' own marshalling meets the
 * host's managed handlers. The numbered slots are spare forwarders of the same kind: the host hands one to
 * managed code in place of a native function (HostGetSlot/HostSetSlot). x86-64 only.
 */
#include <string.h>

#define EXPORTS(X) \
    X(APEAtomFromBool) X(APEAtomFromBytes) X(APEAtomFromInt) X(APEAtomFromNumber) X(APEAtomFromUTF16) \
    X(APEAtomGetNull) X(APEAtomGetType) X(APEAtomGetUndefined) X(APEAtomRelease) X(APEAtomRetain) \
    X(APEAtomToBool) X(APEAtomToBytes) X(APEAtomToInt) X(APEAtomToNumber) X(APEAtomToUTF16) \
    X(APEObjectCreate) X(APEObjectDeleteProperty) X(APEObjectEnumerate) X(APEObjectGetClassName) \
    X(APEObjectGetClassObject) X(APEObjectGetProperty) X(APEObjectGetPropertyFlags) X(APEObjectInvokeMethod) \
    X(APEObjectPutProperty) X(APEPlayerRetrieveException) X(ChangeWorkingDirectory) X(CheckIMSToken) \
    X(CloseFTPSession) X(CreateFTPSession) X(CreateHybridNativeObject) X(CreateProxiedNativeObject) \
    X(DVAAreModKeysDown) X(DVAGetCurrentModKeys) X(DeleteDirectory) X(DetectServerProtocols) \
    X(DirectoryExists) X(DotNetAlert) X(DotNetAssertionFailedMessage) X(DotNetLog) X(DotNetTrace) \
    X(DownloadData) X(DownloadText) X(GetBrightness) X(GetDVAThemeColor) X(GetFTPData) X(GetFTPMessage) \
    X(GetFTPStringData) X(GetIMSToken) X(GetIMSTokenSync) X(GetInitialWorkingDirectory) X(GetMD5Fingerprint) \
    X(GetOWLPaletteState) X(GetOWLThemeColor) X(GetPlayer) X(GetServerProtocols) X(GetWorkingDirectory) \
    X(HideBackgroundModals) X(LoginFTPSession) X(MakeDirectory) X(MuseAMTGetAdobeID) X(MuseAMTGetUserGUID) \
    X(MuseBringDocumentHostToFront) X(MuseCloseDocument) X(MuseGetActiveDocument) X(MuseGetActiveMode) \
    X(MuseGetActiveSite) X(MuseGetActiveTool) X(MuseGetDocumentIndex) X(MuseGetFrontDocumentHost) \
    X(MuseGetLocale) X(MuseGetNthDocument) X(MuseGetNumDocuments) X(MuseIsDocumentOpen) \
    X(MuseStringAddSubstitution) X(MuseStringClearSubstitutions) X(MuseStringGetTranslatedString) \
    X(MuseStringGetUnitString) X(MuseSysGetFilePath) X(MuseSysGetPath) X(MuseSysGetPathSeperator) \
    X(MuseSysGetPlatform) X(MuseUpdateDocumentTitles) X(OWLAdjustUIVisibility) X(ParseToXHTML) \
    X(RegisterCallbacks) X(RegisterCustomDataType) X(RegisterManagedCallback) X(ReleaseProxiedNativeObject) \
    X(RemoveFile) X(RemoveMD5Fingerprint) X(RestoreBackgroundModals) X(SetBrightness) X(StartupComplete) \
    X(TestMarshalledString) X(TrustMD5Fingerprint) X(UpdateShareButton) X(UploadData) X(UploadText)

#define DEFINE(name) \
    static void *p_##name __attribute__((used)); \
    __attribute__((naked, visibility("default"))) void name(void) { __asm__ volatile("jmp *p_" #name "(%rip)"); }
EXPORTS(DEFINE)

#define ENTRY(name) { #name, &p_##name },
static const struct { const char *name; void **target; } sExports[] = { EXPORTS(ENTRY) };

__attribute__((visibility("default"))) int HostSetExport(const char *name, void *fn)
{
    for (unsigned i = 0; i < sizeof(sExports) / sizeof(sExports[0]); i++)
        if (strcmp(sExports[i].name, name) == 0) { *sExports[i].target = fn; return 1; }
    return 0;
}

/* After this, every export does nothing and answers 0: the process is ending and managed code may be gone. */
static long Nothing(void) { return 0; }
__attribute__((visibility("default"))) void HostDisableExports(void)
{
    for (unsigned i = 0; i < sizeof(sExports) / sizeof(sExports[0]); i++) *sExports[i].target = (void *)Nothing;
}

#define SLOT_COUNT 256
static void *sSlots[SLOT_COUNT] __attribute__((used));
extern char sSlotCode[];
/* Slot i is 8 bytes at sSlotCode + 8 * i: a jump through sSlots[i]. */
__asm__(".text\n.balign 8\nsSlotCode:\n.set i, 0\n.rept 256\njmp *sSlots+8*i(%rip)\n.balign 8\n.set i, i+1\n.endr\n");

__attribute__((visibility("default"))) void *HostGetSlot(int i) { return i >= 0 && i < SLOT_COUNT ? sSlotCode + 8 * i : 0; }
__attribute__((visibility("default"))) void HostSetSlot(int i, void *fn) { if (i >= 0 && i < SLOT_COUNT) sSlots[i] = fn; }
