/*
 * Stand-in for user32.dll: not Windows, only the calls that UccSipPhone makes, plus the two parts of a
 * desktop that its example and tests play: the mouse (mouse_event) and a window reading its queue
 * (PeekMessageA). Messages queue per thread (by the system's thread id) or per window handle.
 * A WH_MOUSE_LL hook runs on the thread that installed it, inside that thread's GetMessageA or
 * PeekMessageA; mouse_event returns once every hook has seen its events.
 */
#define _GNU_SOURCE
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <sys/syscall.h>
#include <time.h>
#include <unistd.h>

#define WH_MOUSE_LL 14
#define WM_QUIT 0x0012
#define PM_REMOVE 1u
#define LLMHF_INJECTED 1u
#define SCREEN_WIDTH 1920
#define SCREEN_HEIGHT 1080

typedef struct { int x, y; } POINT;
typedef struct { void *hwnd; unsigned message; uintptr_t wParam; intptr_t lParam; unsigned time; POINT pt; unsigned lPrivate; } MSG;
typedef struct { POINT pt; unsigned mouseData, flags, time; uintptr_t dwExtraInfo; } MSLLHOOKSTRUCT;
typedef intptr_t (*HOOKPROC)(int code, uintptr_t wParam, intptr_t lParam);

typedef struct hook { struct hook *next; HOOKPROC proc; unsigned thread; } hook;

/* A posted message, or a mouse event for a hook (hook set), which counts down *pending once seen. */
typedef struct entry {
    struct entry *next;
    unsigned thread;
    MSG msg;
    hook *hook;
    MSLLHOOKSTRUCT event;
    int *pending;
} entry;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t changed = PTHREAD_COND_INITIALIZER;
static entry *queue;
static hook *hooks;
static POINT cursor;

static unsigned current_thread(void)
{
    return (unsigned)syscall(SYS_gettid);
}

static unsigned now(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (unsigned)(ts.tv_sec * 1000 + ts.tv_nsec / 1000000);
}

/* Under the lock: appends to the queue. */
static entry *post(unsigned thread, void *hwnd, unsigned message, uintptr_t wParam, intptr_t lParam)
{
    entry *e = calloc(1, sizeof *e), **tail = &queue;
    if (e == NULL)
        return NULL;
    e->thread = thread;
    e->msg = (MSG){ hwnd, message, wParam, lParam, now(), cursor, 0 };
    while (*tail)
        tail = &(*tail)->next;
    *tail = e;
    pthread_cond_broadcast(&changed);
    return e;
}

/* Under the lock: the calling thread's hook events run (unlocked) as they are met; the first message
   that fits the filter is copied, and removed when asked. No window handle: the thread's own messages. */
static int take(MSG *msg, void *hwnd, unsigned min, unsigned max, unsigned remove)
{
    unsigned me = current_thread();
    for (entry **p = &queue; *p;) {
        entry *e = *p;
        if (e->hook && e->thread == me) {
            *p = e->next;
            pthread_mutex_unlock(&lock);
            e->hook->proc(0, e->msg.message, (intptr_t)&e->event);
            pthread_mutex_lock(&lock);
            (*e->pending)--;
            pthread_cond_broadcast(&changed);
            free(e);
            p = &queue;
            continue;
        }
        if (!e->hook && (hwnd ? e->msg.hwnd == hwnd : e->thread == me)
            && ((min == 0 && max == 0) || (e->msg.message >= min && e->msg.message <= max))) {
            *msg = e->msg;
            if (remove & PM_REMOVE) {
                *p = e->next;
                free(e);
            }
            return 1;
        }
        p = &e->next;
    }
    return 0;
}

int GetMessageA(MSG *msg, void *hwnd, unsigned min, unsigned max)
{
    pthread_mutex_lock(&lock);
    while (!take(msg, hwnd, min, max, PM_REMOVE))
        pthread_cond_wait(&changed, &lock);
    pthread_mutex_unlock(&lock);
    return msg->message != WM_QUIT;
}

int PeekMessageA(MSG *msg, void *hwnd, unsigned min, unsigned max, unsigned remove)
{
    pthread_mutex_lock(&lock);
    int found = take(msg, hwnd, min, max, remove);
    pthread_mutex_unlock(&lock);
    return found;
}

int PostThreadMessageA(unsigned thread, unsigned message, uintptr_t wParam, intptr_t lParam)
{
    pthread_mutex_lock(&lock);
    int posted = thread != 0 && post(thread, NULL, message, wParam, lParam) != NULL;
    pthread_mutex_unlock(&lock);
    return posted;
}

/* No window handle: a message to the calling thread. */
int PostMessageA(void *hwnd, unsigned message, uintptr_t wParam, intptr_t lParam)
{
    pthread_mutex_lock(&lock);
    int posted = post(hwnd ? 0 : current_thread(), hwnd, message, wParam, lParam) != NULL;
    pthread_mutex_unlock(&lock);
    return posted;
}

/* Only WH_MOUSE_LL, for all threads. */
void *SetWindowsHookExA(int id, HOOKPROC proc, void *module, unsigned thread)
{
    if (id != WH_MOUSE_LL || proc == NULL || thread != 0)
        return NULL;
    hook *h = malloc(sizeof *h);
    if (h == NULL)
        return NULL;
    pthread_mutex_lock(&lock);
    *h = (hook){ hooks, proc, current_thread() };
    hooks = h;
    pthread_mutex_unlock(&lock);
    return h;
}

/* The hook's events not yet seen are dropped. */
int UnhookWindowsHookEx(void *handle)
{
    int found = 0;
    pthread_mutex_lock(&lock);
    for (hook **p = &hooks; *p; p = &(*p)->next) {
        if (*p == handle) {
            *p = (*p)->next;
            found = 1;
            break;
        }
    }
    for (entry **p = &queue; found && *p;) {
        entry *e = *p;
        if (e->hook == handle) {
            *p = e->next;
            (*e->pending)--;
            free(e);
        } else {
            p = &e->next;
        }
    }
    pthread_cond_broadcast(&changed);
    pthread_mutex_unlock(&lock);
    if (found)
        free(handle);
    return found;
}

/* Every hook gets every event, so there is no further hook to call. */
intptr_t CallNextHookEx(void *handle, int code, uintptr_t wParam, intptr_t lParam)
{
    return 0;
}

/* Moves (MOUSEEVENTF_MOVE 0x1, relative unless MOUSEEVENTF_ABSOLUTE 0x8000) and presses and releases
   the left (0x2, 0x4), right (0x8, 0x10) and middle (0x20, 0x40) buttons, in that order. */
void mouse_event(unsigned flags, unsigned dx, unsigned dy, unsigned data, uintptr_t extra)
{
    static const unsigned events[][2] = {
        { 0x0001, 0x0200 }, { 0x0002, 0x0201 }, { 0x0004, 0x0202 }, { 0x0008, 0x0204 },
        { 0x0010, 0x0205 }, { 0x0020, 0x0207 }, { 0x0040, 0x0208 },
    };
    int pending = 0;
    pthread_mutex_lock(&lock);
    if (flags & 0x0001) {
        cursor.x = (flags & 0x8000) ? (int)((long)dx * SCREEN_WIDTH / 65536) : cursor.x + (int)dx;
        cursor.y = (flags & 0x8000) ? (int)((long)dy * SCREEN_HEIGHT / 65536) : cursor.y + (int)dy;
        cursor.x = cursor.x < 0 ? 0 : cursor.x >= SCREEN_WIDTH ? SCREEN_WIDTH - 1 : cursor.x;
        cursor.y = cursor.y < 0 ? 0 : cursor.y >= SCREEN_HEIGHT ? SCREEN_HEIGHT - 1 : cursor.y;
    }
    for (unsigned i = 0; i < sizeof events / sizeof events[0]; i++) {
        if (!(flags & events[i][0]))
            continue;
        for (hook *h = hooks; h; h = h->next) {
            entry *e = post(h->thread, NULL, events[i][1], 0, 0);
            if (e == NULL)
                continue;
            e->hook = h;
            e->event = (MSLLHOOKSTRUCT){ cursor, data, LLMHF_INJECTED, e->msg.time, extra };
            e->pending = &pending;
            pending++;
        }
    }
    while (pending > 0)
        pthread_cond_wait(&changed, &lock);
    pthread_mutex_unlock(&lock);
}
