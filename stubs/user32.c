/*
 * Stand-in for Windows' user32.dll, for running the program under Mono on Linux/X11.
 * Built by src/CopyPaste.csproj into libuser32.so beside the exe, where Mono finds it for
 * DllImport("user32.dll"). It holds only the seven functions NativeMethods declares, doing
 * their work on X: hotkeys are passive key grabs on the root window, clipboard changes come
 * from XFixes, the foreground window is the X input focus and SendInput is XTest.
 * WM_HOTKEY and WM_CLIPBOARDUPDATE reach Mono's windows as the ClientMessage that Mono's
 * X11 driver reads as a posted message (_SWF_PostMessageAtom: hwnd, msg, wParam, lParam).
 * It has a Display connection of its own, read by its own thread; every Xlib call on it is
 * made under one mutex (Mono has called XInitThreads before it opened its own display).
 */
#include <X11/Xlib.h>
#include <X11/keysym.h>
#include <X11/extensions/XTest.h>
#include <X11/extensions/Xfixes.h>
#include <errno.h>
#include <pthread.h>
#include <stdint.h>
#include <string.h>
#include <sys/select.h>
#include <time.h>

#define WM_HOTKEY 0x0312
#define WM_CLIPBOARDUPDATE 0x031D
#define MOD_ALT 0x0001
#define MOD_CONTROL 0x0002
#define MOD_SHIFT 0x0004
#define MOD_WIN 0x0008
#define INPUT_KEYBOARD 1
#define KEYEVENTF_KEYUP 0x0002
#define ERROR_INVALID_PARAMETER 87
#define ERROR_HOTKEY_ALREADY_REGISTERED 1409
#define MAX_ENTRIES 64
/* Mono changes the clipboard owner several times for one write: one notice once it settles. */
#define CLIPBOARD_SETTLE_MS 40

typedef int BOOL;

struct hotkey {
    Window hwnd;
    int id;
    unsigned int modifiers;
    unsigned int vk;
    KeyCode keycode;
    unsigned int x_modifiers;
};

static struct hotkey hotkeys[MAX_ENTRIES];
static int hotkey_count;
static Window listeners[MAX_ENTRIES];
static int listener_count;

static Display *display;
static Atom post_message_atom;
static int fixes_event_base;
static double clipboard_changed_at;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_once_t started = PTHREAD_ONCE_INIT;

static int grab_refused;
static XErrorHandler mono_error_handler;

/* CapsLock and NumLock must not stop a hotkey, so every grab is made with each of them too. */
static const unsigned int lock_variants[] = { 0, LockMask, Mod2Mask, LockMask | Mod2Mask };

static double now_ms(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return ts.tv_sec * 1000.0 + ts.tv_nsec / 1e6;
}

static KeySym vk_to_keysym(unsigned int vk)
{
    if (vk >= 0x30 && vk <= 0x39) return XK_0 + (vk - 0x30);
    if (vk >= 0x41 && vk <= 0x5A) return XK_a + (vk - 0x41);
    if (vk >= 0x60 && vk <= 0x69) return XK_KP_0 + (vk - 0x60);
    if (vk >= 0x70 && vk <= 0x87) return XK_F1 + (vk - 0x70);
    switch (vk) {
    case 0x08: return XK_BackSpace;
    case 0x09: return XK_Tab;
    case 0x0D: return XK_Return;
    case 0x10: return XK_Shift_L;
    case 0x11: return XK_Control_L;
    case 0x12: return XK_Alt_L;
    case 0x1B: return XK_Escape;
    case 0x20: return XK_space;
    case 0x21: return XK_Prior;
    case 0x22: return XK_Next;
    case 0x23: return XK_End;
    case 0x24: return XK_Home;
    case 0x25: return XK_Left;
    case 0x26: return XK_Up;
    case 0x27: return XK_Right;
    case 0x28: return XK_Down;
    case 0x2D: return XK_Insert;
    case 0x2E: return XK_Delete;
    case 0x5B: return XK_Super_L;
    case 0xBB: return XK_equal;
    case 0xBC: return XK_comma;
    case 0xBD: return XK_minus;
    case 0xBE: return XK_period;
    case 0xBF: return XK_slash;
    default: return NoSymbol;
    }
}

static unsigned int to_x_modifiers(unsigned int modifiers)
{
    unsigned int mask = 0;
    if (modifiers & MOD_ALT) mask |= Mod1Mask;
    if (modifiers & MOD_CONTROL) mask |= ControlMask;
    if (modifiers & MOD_SHIFT) mask |= ShiftMask;
    if (modifiers & MOD_WIN) mask |= Mod4Mask;
    return mask;
}

/* Caller holds the lock. */
static void post_message(Window hwnd, long msg, long wparam, long lparam)
{
    XEvent ev;
    memset(&ev, 0, sizeof ev);
    ev.xclient.type = ClientMessage;
    ev.xclient.window = hwnd;
    ev.xclient.message_type = post_message_atom;
    ev.xclient.format = 32;
    ev.xclient.data.l[0] = (long)hwnd;
    ev.xclient.data.l[1] = msg;
    ev.xclient.data.l[2] = wparam;
    ev.xclient.data.l[3] = lparam;
    XSendEvent(display, hwnd, False, NoEventMask, &ev);
    XFlush(display);
}

/* Caller holds the lock. */
static void handle_event(XEvent *ev)
{
    if (ev->type == KeyPress) {
        /* The grab is synchronous: release it at once, so the key releases reach the focused
           window and Mono does not think Ctrl is still held. */
        XUngrabKeyboard(display, ev->xkey.time);
        unsigned int state = ev->xkey.state & ~(LockMask | Mod2Mask);
        for (int i = 0; i < hotkey_count; i++) {
            struct hotkey *h = &hotkeys[i];
            if (h->keycode == ev->xkey.keycode && h->x_modifiers == state)
                post_message(h->hwnd, WM_HOTKEY, h->id, (long)((h->vk << 16) | (h->modifiers & 0x0F)));
        }
    } else if (ev->type == fixes_event_base + XFixesSelectionNotify) {
        clipboard_changed_at = now_ms();
    }
}

static void *event_loop(void *unused)
{
    (void)unused;
    int fd = ConnectionNumber(display);
    for (;;) {
        fd_set fds;
        FD_ZERO(&fds);
        FD_SET(fd, &fds);
        struct timeval timeout = { 0, 10000 };
        select(fd + 1, &fds, NULL, NULL, &timeout);

        pthread_mutex_lock(&lock);
        while (XPending(display)) {
            XEvent ev;
            XNextEvent(display, &ev);
            handle_event(&ev);
        }
        if (clipboard_changed_at != 0 && now_ms() - clipboard_changed_at >= CLIPBOARD_SETTLE_MS) {
            clipboard_changed_at = 0;
            for (int i = 0; i < listener_count; i++)
                post_message(listeners[i], WM_CLIPBOARDUPDATE, 0, 0);
        }
        pthread_mutex_unlock(&lock);
    }
    return NULL;
}

static void start(void)
{
    display = XOpenDisplay(NULL);
    if (display == NULL)
        return;

    post_message_atom = XInternAtom(display, "_SWF_PostMessageAtom", False);
    int fixes_error_base;
    if (XFixesQueryExtension(display, &fixes_event_base, &fixes_error_base))
        XFixesSelectSelectionInput(display, DefaultRootWindow(display),
                                   XInternAtom(display, "CLIPBOARD", False),
                                   XFixesSetSelectionOwnerNotifyMask);
    XFlush(display);

    pthread_t thread;
    pthread_create(&thread, NULL, event_loop, NULL);
    pthread_detach(thread);
}

static int started_ok(void)
{
    pthread_once(&started, start);
    return display != NULL;
}

/* Catches the BadAccess of a key that another X client has grabbed; other errors go on to the
   handler Mono set. */
static int on_grab_error(Display *d, XErrorEvent *error)
{
    if (d == display && error->error_code == BadAccess) {
        grab_refused = 1;
        return 0;
    }
    return mono_error_handler != NULL ? mono_error_handler(d, error) : 0;
}

static void ungrab(KeyCode keycode, unsigned int x_modifiers)
{
    for (int v = 0; v < 4; v++)
        XUngrabKey(display, keycode, x_modifiers | lock_variants[v], DefaultRootWindow(display));
}

BOOL RegisterHotKey(void *hwnd, int id, unsigned int modifiers, unsigned int vk)
{
    if (!started_ok())
        return 0;

    KeySym keysym = vk_to_keysym(vk);
    pthread_mutex_lock(&lock);
    KeyCode keycode = keysym == NoSymbol ? 0 : XKeysymToKeycode(display, keysym);
    unsigned int x_modifiers = to_x_modifiers(modifiers);
    int taken = 0, registered = 0;
    for (int i = 0; i < hotkey_count; i++)
        if (hotkeys[i].keycode == keycode && hotkeys[i].x_modifiers == x_modifiers)
            taken = 1;

    if (keycode != 0 && !taken && hotkey_count < MAX_ENTRIES) {
        grab_refused = 0;
        mono_error_handler = XSetErrorHandler(on_grab_error);
        for (int v = 0; v < 4; v++)
            XGrabKey(display, keycode, x_modifiers | lock_variants[v], DefaultRootWindow(display),
                     False, GrabModeAsync, GrabModeSync);
        XSync(display, False);
        XSetErrorHandler(mono_error_handler);
        if (grab_refused) {
            ungrab(keycode, x_modifiers);
        } else {
            hotkeys[hotkey_count++] = (struct hotkey){ (Window)hwnd, id, modifiers, vk, keycode, x_modifiers };
            registered = 1;
        }
    }
    pthread_mutex_unlock(&lock);

    if (!registered)
        errno = keycode == 0 ? ERROR_INVALID_PARAMETER : ERROR_HOTKEY_ALREADY_REGISTERED;
    return registered;
}

BOOL UnregisterHotKey(void *hwnd, int id)
{
    if (!started_ok())
        return 0;

    int found = 0;
    pthread_mutex_lock(&lock);
    for (int i = 0; i < hotkey_count; i++) {
        if (hotkeys[i].hwnd == (Window)hwnd && hotkeys[i].id == id) {
            ungrab(hotkeys[i].keycode, hotkeys[i].x_modifiers);
            XFlush(display);
            hotkeys[i--] = hotkeys[--hotkey_count];
            found = 1;
        }
    }
    pthread_mutex_unlock(&lock);
    return found;
}

BOOL AddClipboardFormatListener(void *hwnd)
{
    if (!started_ok() || fixes_event_base == 0)
        return 0;

    int added = 0;
    pthread_mutex_lock(&lock);
    if (listener_count < MAX_ENTRIES) {
        listeners[listener_count++] = (Window)hwnd;
        added = 1;
    }
    pthread_mutex_unlock(&lock);
    return added;
}

BOOL RemoveClipboardFormatListener(void *hwnd)
{
    if (!started_ok())
        return 0;

    int found = 0;
    pthread_mutex_lock(&lock);
    for (int i = 0; i < listener_count; i++) {
        if (listeners[i] == (Window)hwnd) {
            listeners[i--] = listeners[--listener_count];
            found = 1;
        }
    }
    pthread_mutex_unlock(&lock);
    return found;
}

void *GetForegroundWindow(void)
{
    if (!started_ok())
        return NULL;

    Window focus;
    int revert_to;
    pthread_mutex_lock(&lock);
    XGetInputFocus(display, &focus, &revert_to);
    pthread_mutex_unlock(&lock);
    return focus == None || focus == PointerRoot ? NULL : (void *)focus;
}

BOOL SetForegroundWindow(void *hwnd)
{
    if (!started_ok())
        return 0;

    pthread_mutex_lock(&lock);
    XRaiseWindow(display, (Window)hwnd);
    XSetInputFocus(display, (Window)hwnd, RevertToParent, CurrentTime);
    XFlush(display);
    pthread_mutex_unlock(&lock);
    return 1;
}

/* Only keyboard entries are sent. In INPUT the union follows the type at pointer alignment:
   KEYBDINPUT's wVk is at that offset and its dwFlags 4 bytes later. */
unsigned int SendInput(unsigned int count, const unsigned char *inputs, int size)
{
    if (!started_ok())
        return 0;

    unsigned int sent = 0;
    pthread_mutex_lock(&lock);
    for (unsigned int i = 0; i < count; i++) {
        const unsigned char *input = inputs + (size_t)i * size;
        uint32_t type, flags;
        uint16_t vk;
        memcpy(&type, input, sizeof type);
        memcpy(&vk, input + sizeof(void *), sizeof vk);
        memcpy(&flags, input + sizeof(void *) + 4, sizeof flags);
        KeySym keysym = vk_to_keysym(vk);
        KeyCode keycode = keysym == NoSymbol ? 0 : XKeysymToKeycode(display, keysym);
        if (type != INPUT_KEYBOARD || keycode == 0)
            continue;
        XTestFakeKeyEvent(display, keycode, !(flags & KEYEVENTF_KEYUP), CurrentTime);
        sent++;
    }
    XFlush(display);
    pthread_mutex_unlock(&lock);
    return sent;
}
