/* Stand-in for the parts of Windows' kernel32, user32, setupapi and hid that WinApi declares and
 * the programs call, and for the vendor OpenSSL export SSL_CTX_set_tlsext_micro_fragment; written
 * from the callers, for Linux under Mono. WinApi.dll.config and OpenSsl.dll.config map the DLL
 * names here. A failing call sets errno to the Windows error code: Mono hands errno to
 * Marshal.GetLastWin32Error.
 *
 * HID devices are the device stand-ins registered in $SECUREBOARD_HID_DIR (default
 * /tmp/secureboard-hid): <name>.sock, a listening unix SOCK_SEQPACKET socket (one 65-byte report
 * per message), and <name>.info, lines key=value (vendor, product, version, manufacturer,
 * product_string, serial). SendInput types into the X display of $DISPLAY through XTest. */
#define _GNU_SOURCE
#include <dirent.h>
#include <dlfcn.h>
#include <errno.h>
#include <fcntl.h>
#include <limits.h>
#include <pthread.h>
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <sys/un.h>
#include <unistd.h>

typedef int BOOL;
typedef uint16_t WCHAR;
typedef struct { uint32_t d1; uint16_t d2, d3; uint8_t d4[8]; } GUID;

#define ERROR_INVALID_HANDLE 6
#define ERROR_GEN_FAILURE 31
#define ERROR_INVALID_PARAMETER 87
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_NO_MORE_ITEMS 259
#define ERROR_DEVICE_NOT_CONNECTED 1167
#define ERROR_INVALID_HOOK_HANDLE 1404

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static BOOL fail(int error)
{
    errno = error;
    return 0;
}

/* UTF-16 <-> UTF-8 for paths and the .info strings. */
static void to_utf8(const WCHAR *s, char *out, size_t size)
{
    size_t n = 0;
    for (; *s && n + 4 < size; s++) {
        uint32_t c = *s;
        if (c >= 0xD800 && c < 0xDC00 && s[1] >= 0xDC00 && s[1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*++s - 0xDC00);
        if (c < 0x80) out[n++] = c;
        else if (c < 0x800) { out[n++] = 0xC0 | c >> 6; out[n++] = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { out[n++] = 0xE0 | c >> 12; out[n++] = 0x80 | (c >> 6 & 0x3F); out[n++] = 0x80 | (c & 0x3F); }
        else { out[n++] = 0xF0 | c >> 18; out[n++] = 0x80 | (c >> 12 & 0x3F); out[n++] = 0x80 | (c >> 6 & 0x3F); out[n++] = 0x80 | (c & 0x3F); }
    }
    out[n] = 0;
}

/* Writes s as UTF-16 with its terminator into size bytes; false when it does not fit. */
static BOOL to_utf16(const char *s, WCHAR *out, size_t size)
{
    const unsigned char *p = (const unsigned char *)s;
    size_t n = 0, max = size / 2;
    if (!max) return 0;
    while (*p) {
        uint32_t c = *p++;
        int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        c &= more ? 0x3F >> more : 0x7F;
        while (more-- && (*p & 0xC0) == 0x80) c = c << 6 | (*p++ & 0x3F);
        if (n + (c >= 0x10000) + 1 >= max) return 0;
        if (c >= 0x10000) { out[n++] = 0xD800 + ((c - 0x10000) >> 10); c = 0xDC00 + (c & 0x3FF); }
        out[n++] = c;
    }
    out[n] = 0;
    return 1;
}

/* ---- kernel32: console ---- */

/* A standard handle is non-zero while its stream (fd 0, 1, 2) is open: the value is fd + 1. */
void *GetStdHandle(int32_t n)
{
    int fd = -10 - n;
    if (fd < 0 || fd > 2) { errno = ERROR_INVALID_PARAMETER; return (void *)-1; }
    return fcntl(fd, F_GETFD) == -1 ? NULL : (void *)(intptr_t)(fd + 1);
}

BOOL AttachConsole(uint32_t pid) { return 1; }
BOOL SetStdHandle(int32_t n, void *handle) { return 1; }
BOOL FreeConsole(void) { return 1; }

/* ---- kernel32: device handles ---- */

/* Mono's FileStream only takes handles Mono opened: /dev/null is opened through System.IO.MonoIO,
 * then the connected device socket is duplicated onto that descriptor. */
typedef void *(*get_corlib_fn)(void);
typedef void *(*class_from_name_fn)(void *, const char *, const char *);
typedef void *(*method_from_name_fn)(void *, const char *, int);
typedef void *(*runtime_invoke_fn)(void *, void *, void **, void **);
typedef void *(*object_unbox_fn)(void *);
static runtime_invoke_fn mono_invoke;
static object_unbox_fn mono_unbox;
static void *monoio_open, *monoio_close;

static BOOL mono_init(void)
{
    if (monoio_open) return 1;
    get_corlib_fn corlib = (get_corlib_fn)dlsym(RTLD_DEFAULT, "mono_get_corlib");
    class_from_name_fn from_name = (class_from_name_fn)dlsym(RTLD_DEFAULT, "mono_class_from_name");
    method_from_name_fn method = (method_from_name_fn)dlsym(RTLD_DEFAULT, "mono_class_get_method_from_name");
    mono_invoke = (runtime_invoke_fn)dlsym(RTLD_DEFAULT, "mono_runtime_invoke");
    mono_unbox = (object_unbox_fn)dlsym(RTLD_DEFAULT, "mono_object_unbox");
    if (!corlib || !from_name || !method || !mono_invoke || !mono_unbox) return 0;
    void *monoio = from_name(corlib(), "System.IO", "MonoIO");
    monoio_close = monoio ? method(monoio, "Close", 2) : NULL;
    monoio_open = monoio ? method(monoio, "Open", 6) : NULL;
    return monoio_open && monoio_close;
}

struct device {
    struct device *next;
    intptr_t handle;
    unsigned vendor, product, version;
    char manufacturer[128], product_string[128], serial[128];
};
static struct device *devices;

static void read_info(const char *path, struct device *d)
{
    char line[256];
    FILE *f = fopen(path, "r");
    while (f && fgets(line, sizeof line, f)) {
        char *value = strchr(line, '=');
        if (!value) continue;
        *value++ = 0;
        value[strcspn(value, "\r\n")] = 0;
        if (!strcmp(line, "vendor")) d->vendor = strtoul(value, NULL, 0);
        else if (!strcmp(line, "product")) d->product = strtoul(value, NULL, 0);
        else if (!strcmp(line, "version")) d->version = strtoul(value, NULL, 0);
        else if (!strcmp(line, "manufacturer")) snprintf(d->manufacturer, sizeof d->manufacturer, "%s", value);
        else if (!strcmp(line, "product_string")) snprintf(d->product_string, sizeof d->product_string, "%s", value);
        else if (!strcmp(line, "serial")) snprintf(d->serial, sizeof d->serial, "%s", value);
    }
    if (f) fclose(f);
}

void *CreateFileW(const WCHAR *name, uint32_t access, uint32_t share, void *security, uint32_t disposition,
                  uint32_t flags, void *template_file)
{
    static const WCHAR devnull[] = u"/dev/null";
    struct sockaddr_un addr = { .sun_family = AF_UNIX };
    to_utf8(name, addr.sun_path, sizeof addr.sun_path);
    int fd = socket(AF_UNIX, SOCK_SEQPACKET | SOCK_CLOEXEC, 0);
    if (fd < 0 || connect(fd, (struct sockaddr *)&addr, sizeof addr) < 0) {
        int error = errno == ENOENT ? 2 : errno == EACCES ? 5 : ERROR_DEVICE_NOT_CONNECTED;
        if (fd >= 0) close(fd);
        errno = error;
        return (void *)-1;
    }
    struct device *d = calloc(1, sizeof *d);
    size_t len = strlen(addr.sun_path);
    if (len > 5 && !strcmp(addr.sun_path + len - 5, ".sock")) {
        strcpy(addr.sun_path + len - 5, ".info");
        read_info(addr.sun_path, d);
    }
    int32_t mode = 3, rw = 3, options = 0, error = 0; /* FileMode.Open, ReadWrite, share ReadWrite */
    void *args[] = { (void *)devnull, &mode, &rw, &rw, &options, &error }, *exc = NULL;
    pthread_mutex_lock(&lock);
    if (mono_init()) {
        void *result = mono_invoke(monoio_open, NULL, args, &exc);
        d->handle = result && !exc ? *(intptr_t *)mono_unbox(result) : -1;
    } else
        d->handle = -1;
    if (d->handle != -1 && dup3(fd, (int)d->handle, O_CLOEXEC) >= 0) {
        d->next = devices;
        devices = d;
    } else {
        free(d);
        d = NULL;
    }
    pthread_mutex_unlock(&lock);
    close(fd);
    if (!d) { errno = ERROR_GEN_FAILURE; return (void *)-1; }
    return (void *)d->handle;
}

static struct device *find_device(void *handle)
{
    struct device *d;
    pthread_mutex_lock(&lock);
    for (d = devices; d && d->handle != (intptr_t)handle; d = d->next);
    pthread_mutex_unlock(&lock);
    return d;
}

BOOL CloseHandle(void *handle)
{
    struct device **p, *d = NULL;
    pthread_mutex_lock(&lock);
    for (p = &devices; *p; p = &(*p)->next)
        if ((*p)->handle == (intptr_t)handle) { d = *p; *p = d->next; break; }
    pthread_mutex_unlock(&lock);
    if (!d) return fail(ERROR_INVALID_HANDLE);
    shutdown((int)d->handle, SHUT_RDWR); /* ends a read still waiting, as Windows cancels pending I/O */
    int32_t error = 0;
    void *args[] = { &d->handle, &error }, *exc = NULL;
    mono_invoke(monoio_close, NULL, args, &exc);
    free(d);
    return exc ? fail(ERROR_GEN_FAILURE) : 1;
}

/* ---- hid ---- */

void HidD_GetHidGuid(GUID *guid)
{
    static const GUID hid = { 0x4D1E55B2, 0xF16F, 0x11CF, { 0x88, 0xCB, 0x00, 0x11, 0x11, 0x00, 0x00, 0x30 } };
    *guid = hid;
}

typedef struct { uint32_t size; uint16_t vendor, product, version; } HIDD_ATTRIBUTES;

BOOL HidD_GetAttributes(void *handle, HIDD_ATTRIBUTES *attributes)
{
    struct device *d = find_device(handle);
    if (!d) return fail(ERROR_INVALID_HANDLE);
    attributes->vendor = d->vendor;
    attributes->product = d->product;
    attributes->version = d->version;
    return 1;
}

static BOOL get_string(void *handle, size_t field, WCHAR *buffer, uint32_t length)
{
    struct device *d = find_device(handle);
    if (!d) return fail(ERROR_INVALID_HANDLE);
    const char *s = (const char *)d + field;
    if (!*s) return fail(ERROR_GEN_FAILURE);
    return to_utf16(s, buffer, length) ? 1 : fail(ERROR_INSUFFICIENT_BUFFER);
}

BOOL HidD_GetManufacturerString(void *h, WCHAR *b, uint32_t n) { return get_string(h, offsetof(struct device, manufacturer), b, n); }
BOOL HidD_GetProductString(void *h, WCHAR *b, uint32_t n) { return get_string(h, offsetof(struct device, product_string), b, n); }
BOOL HidD_GetSerialNumberString(void *h, WCHAR *b, uint32_t n) { return get_string(h, offsetof(struct device, serial), b, n); }

/* ---- setupapi ---- */

struct device_set { int count; char **paths; };
typedef struct { uint32_t size; GUID guid; uint32_t flags; uintptr_t reserved; } SP_DEVICE_INTERFACE_DATA;

/* A socket is live while a process listens on it (flag __SO_ACCEPTCON in /proc/net/unix, which
 * names it by the path it was bound to). */
static int listening(const char *path, const char *real)
{
    char line[512], *p;
    unsigned long flags;
    int found = 0;
    FILE *f = fopen("/proc/net/unix", "r");
    while (f && !found && fgets(line, sizeof line, f)) {
        line[strcspn(line, "\n")] = 0;
        p = strrchr(line, ' ');
        found = p && (!strcmp(p + 1, path) || !strcmp(p + 1, real)) && sscanf(line, "%*s %*s %*s %lx", &flags) == 1 && flags & 0x10000;
    }
    if (f) fclose(f);
    return found;
}

static int by_name(const void *a, const void *b) { return strcmp(*(char **)a, *(char **)b); }

/* Lists the registered devices, whatever class and flags are asked for. */
void *SetupDiGetClassDevsW(const GUID *guid, const WCHAR *enumerator, void *parent, uint32_t flags)
{
    const char *dir = getenv("SECUREBOARD_HID_DIR");
    char path[PATH_MAX], real[PATH_MAX];
    struct device_set *set = calloc(1, sizeof *set);
    if (!dir || !*dir) dir = "/tmp/secureboard-hid";
    DIR *d = opendir(dir);
    struct dirent *e;
    while (d && (e = readdir(d))) {
        size_t len = strlen(e->d_name);
        if (len < 6 || strcmp(e->d_name + len - 5, ".info")) continue;
        snprintf(path, sizeof path, "%s/%.*s.sock", dir, (int)len - 5, e->d_name);
        if (!realpath(path, real) || !listening(path, real)) continue;
        set->paths = realloc(set->paths, (set->count + 1) * sizeof *set->paths);
        set->paths[set->count++] = strdup(real);
    }
    if (d) closedir(d);
    qsort(set->paths, set->count, sizeof *set->paths, by_name);
    return set;
}

BOOL SetupDiEnumDeviceInterfaces(struct device_set *set, void *info, const GUID *guid, uint32_t index,
                                 SP_DEVICE_INTERFACE_DATA *data)
{
    if (index >= (uint32_t)set->count) return fail(ERROR_NO_MORE_ITEMS);
    data->guid = *guid;
    data->flags = 1; /* SPINT_ACTIVE */
    data->reserved = index;
    return 1;
}

/* The detail is cbSize (4 bytes) followed by the UTF-16 path. */
BOOL SetupDiGetDeviceInterfaceDetailW(struct device_set *set, SP_DEVICE_INTERFACE_DATA *data, uint8_t *detail,
                                      uint32_t size, uint32_t *required, void *info)
{
    if (data->reserved >= (uintptr_t)set->count) return fail(ERROR_NO_MORE_ITEMS);
    const char *path = set->paths[data->reserved];
    if (required) *required = 4 + 2 * (strlen(path) + 1);
    if (!detail || size < 4 || !to_utf16(path, (WCHAR *)(detail + 4), size - 4)) return fail(ERROR_INSUFFICIENT_BUFFER);
    return 1;
}

BOOL SetupDiDestroyDeviceInfoList(struct device_set *set)
{
    for (int i = 0; i < set->count; i++) free(set->paths[i]);
    free(set->paths);
    free(set);
    return 1;
}

/* ---- user32 ---- */

/* A Mono window has no system menu. */
void *GetSystemMenu(void *window, BOOL revert) { return NULL; }
BOOL AppendMenu(void *menu, uint32_t flags, uintptr_t id, const WCHAR *text) { return fail(1401); /* ERROR_INVALID_MENU_HANDLE */ }
BOOL SetForegroundWindow(void *window) { return 0; }

/* Only EM_SETCUEBANNER is sent; it is accepted (Mono's TextBox shows no cue banner). */
intptr_t SendMessage(void *window, uint32_t msg, intptr_t wparam, intptr_t lparam) { return msg == 0x1501; }

/* Low-level hooks are registered and removed; there is no physical keyboard under X here whose
 * events they could filter, so none is ever called. */
static void *hooks[16];

void *SetWindowsHookEx(int32_t id, void *proc, void *module, uint32_t thread)
{
    pthread_mutex_lock(&lock);
    intptr_t i = 0;
    while (i < 16 && hooks[i]) i++;
    if (i < 16) hooks[i] = proc;
    pthread_mutex_unlock(&lock);
    if (i == 16 || !proc) { errno = ERROR_INVALID_PARAMETER; return NULL; }
    return (void *)(i + 1);
}

BOOL UnhookWindowsHookEx(void *hook)
{
    intptr_t i = (intptr_t)hook - 1;
    if (i < 0 || i >= 16 || !hooks[i]) return fail(ERROR_INVALID_HOOK_HANDLE);
    hooks[i] = NULL;
    return 1;
}

intptr_t CallNextHookEx(void *hook, int32_t code, uintptr_t wparam, intptr_t lparam) { return 0; }

/* US layout: Windows virtual-key code, set-1 scan code (0xE0.. for extended keys), X keysym name. */
static const struct key { uint16_t vk, scan; const char *name; } keys[] = {
    {0x08, 0x0E, "BackSpace"}, {0x09, 0x0F, "Tab"}, {0x0D, 0x1C, "Return"}, {0x0D, 0xE01C, "KP_Enter"},
    {0x10, 0x2A, "Shift_L"}, {0x11, 0x1D, "Control_L"}, {0x11, 0xE01D, "Control_R"}, {0x12, 0x38, "Alt_L"},
    {0x12, 0xE038, "Alt_R"}, {0x13, 0x45, "Pause"}, {0x14, 0x3A, "Caps_Lock"}, {0x1B, 0x01, "Escape"},
    {0x20, 0x39, "space"}, {0x21, 0xE049, "Prior"}, {0x22, 0xE051, "Next"}, {0x23, 0xE04F, "End"},
    {0x24, 0xE047, "Home"}, {0x25, 0xE04B, "Left"}, {0x26, 0xE048, "Up"}, {0x27, 0xE04D, "Right"},
    {0x28, 0xE050, "Down"}, {0x2C, 0xE037, "Print"}, {0x2D, 0xE052, "Insert"}, {0x2E, 0xE053, "Delete"},
    {0x30, 0x0B, "0"}, {0x31, 0x02, "1"}, {0x32, 0x03, "2"}, {0x33, 0x04, "3"}, {0x34, 0x05, "4"},
    {0x35, 0x06, "5"}, {0x36, 0x07, "6"}, {0x37, 0x08, "7"}, {0x38, 0x09, "8"}, {0x39, 0x0A, "9"},
    {0x41, 0x1E, "a"}, {0x42, 0x30, "b"}, {0x43, 0x2E, "c"}, {0x44, 0x20, "d"}, {0x45, 0x12, "e"},
    {0x46, 0x21, "f"}, {0x47, 0x22, "g"}, {0x48, 0x23, "h"}, {0x49, 0x17, "i"}, {0x4A, 0x24, "j"},
    {0x4B, 0x25, "k"}, {0x4C, 0x26, "l"}, {0x4D, 0x32, "m"}, {0x4E, 0x31, "n"}, {0x4F, 0x18, "o"},
    {0x50, 0x19, "p"}, {0x51, 0x10, "q"}, {0x52, 0x13, "r"}, {0x53, 0x1F, "s"}, {0x54, 0x14, "t"},
    {0x55, 0x16, "u"}, {0x56, 0x2F, "v"}, {0x57, 0x11, "w"}, {0x58, 0x2D, "x"}, {0x59, 0x15, "y"},
    {0x5A, 0x2C, "z"}, {0x5B, 0xE05B, "Super_L"}, {0x5C, 0xE05C, "Super_R"}, {0x5D, 0xE05D, "Menu"},
    {0x60, 0x52, "KP_0"}, {0x61, 0x4F, "KP_1"}, {0x62, 0x50, "KP_2"}, {0x63, 0x51, "KP_3"}, {0x64, 0x4B, "KP_4"},
    {0x65, 0x4C, "KP_5"}, {0x66, 0x4D, "KP_6"}, {0x67, 0x47, "KP_7"}, {0x68, 0x48, "KP_8"}, {0x69, 0x49, "KP_9"},
    {0x6A, 0x37, "KP_Multiply"}, {0x6B, 0x4E, "KP_Add"}, {0x6D, 0x4A, "KP_Subtract"}, {0x6E, 0x53, "KP_Decimal"},
    {0x6F, 0xE035, "KP_Divide"}, {0x70, 0x3B, "F1"}, {0x71, 0x3C, "F2"}, {0x72, 0x3D, "F3"}, {0x73, 0x3E, "F4"},
    {0x74, 0x3F, "F5"}, {0x75, 0x40, "F6"}, {0x76, 0x41, "F7"}, {0x77, 0x42, "F8"}, {0x78, 0x43, "F9"},
    {0x79, 0x44, "F10"}, {0x7A, 0x57, "F11"}, {0x7B, 0x58, "F12"}, {0x90, 0xE045, "Num_Lock"},
    {0x91, 0x46, "Scroll_Lock"}, {0xA0, 0x2A, "Shift_L"}, {0xA1, 0x36, "Shift_R"}, {0xA2, 0x1D, "Control_L"},
    {0xA3, 0xE01D, "Control_R"}, {0xA4, 0x38, "Alt_L"}, {0xA5, 0xE038, "Alt_R"}, {0xBA, 0x27, "semicolon"},
    {0xBB, 0x0D, "equal"}, {0xBC, 0x33, "comma"}, {0xBD, 0x0C, "minus"}, {0xBE, 0x34, "period"},
    {0xBF, 0x35, "slash"}, {0xC0, 0x29, "grave"}, {0xDB, 0x1A, "bracketleft"}, {0xDC, 0x2B, "backslash"},
    {0xDD, 0x1B, "bracketright"}, {0xDE, 0x28, "apostrophe"}, {0xE2, 0x56, "less"},
};
#define KEY_COUNT (sizeof keys / sizeof *keys)

/* The entry for vk, the extended one (right Ctrl, keypad Enter, ...) when extended is set. */
static const struct key *key_by_vk(unsigned vk, int extended)
{
    const struct key *any = NULL;
    for (size_t i = 0; i < KEY_COUNT; i++) {
        if (keys[i].vk != vk) continue;
        if ((keys[i].scan > 0xFF) == !!extended) return &keys[i];
        if (!any) any = &keys[i];
    }
    return any;
}

void *GetKeyboardLayout(uint32_t thread) { return (void *)0x04090409; /* en-US */ }

/* Only MAPVK_VK_TO_VSC (type 0) is asked for. */
uint32_t MapVirtualKeyEx(uint32_t code, uint32_t type, void *layout)
{
    const struct key *k = type == 0 ? key_by_vk(code, 0) : NULL;
    return k ? k->scan & 0xFF : 0;
}

/* XTest on the display of $DISPLAY; libX11 and libXtst are loaded on the first SendInput. */
typedef unsigned long KeySym;
static struct {
    void *display;
    KeySym (*string_to_keysym)(const char *);
    unsigned char (*keysym_to_keycode)(void *, KeySym);
    int (*fake_key)(void *, unsigned, int, unsigned long);
    int (*sync)(void *, int);
} x;

static BOOL x_init(void)
{
    if (x.display) return 1;
    void *x11 = dlopen("libX11.so.6", RTLD_NOW), *xtst = dlopen("libXtst.so.6", RTLD_NOW);
    if (!x11 || !xtst) return 0;
    void *(*open_display)(const char *) = (void *(*)(const char *))dlsym(x11, "XOpenDisplay");
    x.string_to_keysym = (KeySym(*)(const char *))dlsym(x11, "XStringToKeysym");
    x.keysym_to_keycode = (unsigned char (*)(void *, KeySym))dlsym(x11, "XKeysymToKeycode");
    x.sync = (int (*)(void *, int))dlsym(x11, "XSync");
    x.fake_key = (int (*)(void *, unsigned, int, unsigned long))dlsym(xtst, "XTestFakeKeyEvent");
    if (open_display && x.string_to_keysym && x.keysym_to_keycode && x.sync && x.fake_key)
        x.display = open_display(NULL);
    return x.display != NULL;
}

/* INPUT as Windows lays it out: type, then the union of the input kinds (MOUSEINPUT the largest),
 * aligned for their pointer-sized dwExtraInfo (offset 8 in a 64-bit process); the elements are
 * size bytes apart. Only keyboard inputs are injected; returns how many were. */
typedef struct { int32_t dx, dy; uint32_t mouseData, dwFlags, time; uintptr_t dwExtraInfo; } MOUSEINPUT;
typedef struct { uint16_t wVk, wScan; uint32_t dwFlags, time; uintptr_t dwExtraInfo; } KEYBDINPUT;
typedef struct { uint32_t type; union { MOUSEINPUT mi; KEYBDINPUT ki; } u; } INPUT;

uint32_t SendInput(uint32_t count, const uint8_t *inputs, int32_t size)
{
    uint32_t sent = 0;
    if (size != (int32_t)sizeof(INPUT)) return fail(ERROR_INVALID_PARAMETER);
    pthread_mutex_lock(&lock);
    if (!x_init()) {
        pthread_mutex_unlock(&lock);
        return fail(5); /* ERROR_ACCESS_DENIED: no X display to type into */
    }
    for (uint32_t i = 0; i < count; i++) {
        const uint8_t *input = inputs + (size_t)i * size;
        uint16_t vk;
        uint32_t type, flags;
        memcpy(&type, input + offsetof(INPUT, type), 4);
        memcpy(&vk, input + offsetof(INPUT, u.ki.wVk), 2);
        memcpy(&flags, input + offsetof(INPUT, u.ki.dwFlags), 4);
        if (type != 1) continue; /* INPUT_KEYBOARD */
        /* Virtual-key codes with KEYEVENTF_EXTENDEDKEY (1) and KEYEVENTF_KEYUP (2). */
        const struct key *k = key_by_vk(vk, flags & 1);
        unsigned char code = k ? x.keysym_to_keycode(x.display, x.string_to_keysym(k->name)) : 0;
        if (!code) continue;
        x.fake_key(x.display, code, !(flags & 2), 0);
        sent++;
    }
    x.sync(x.display, 0);
    pthread_mutex_unlock(&lock);
    return sent;
}

/* ---- vendor OpenSSL export ---- */

/* Accepts the mode: the HID reports carry whole TLS records without it here. */
int SSL_CTX_set_tlsext_micro_fragment(void *ctx, int mode) { return 1; }
