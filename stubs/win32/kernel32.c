/*
 * Stand-in for kernel32.dll: not Windows, only the calls that UccSipPhone makes. Threads made by
 * CreateThread (their id is the system's thread id, as the user32.dll stand-in sees it),
 * WaitForSingleObject on such a thread, with its timeout, and CloseHandle.
 */
#define _GNU_SOURCE
#include <errno.h>
#include <pthread.h>
#include <stdlib.h>
#include <sys/syscall.h>
#include <time.h>
#include <unistd.h>

#define WAIT_OBJECT_0 0u
#define WAIT_TIMEOUT 258u
#define WAIT_FAILED 0xFFFFFFFFu
#define INFINITE 0xFFFFFFFFu

typedef unsigned (*thread_start)(void *);

typedef struct thread {
    thread_start start;
    void *parameter;
    unsigned id;
    unsigned ended;
    unsigned closed;
    pthread_mutex_t lock;
    pthread_cond_t changed;
} thread;

/* Sets a field of the thread: the later of its end and CloseHandle frees the thread. */
static void set(thread *t, unsigned *field, unsigned value)
{
    unsigned both;
    pthread_mutex_lock(&t->lock);
    *field = value;
    both = t->ended && t->closed;
    pthread_cond_broadcast(&t->changed);
    pthread_mutex_unlock(&t->lock);
    if (both) {
        pthread_mutex_destroy(&t->lock);
        pthread_cond_destroy(&t->changed);
        free(t);
    }
}

static void *run(void *p)
{
    thread *t = p;
    set(t, &t->id, (unsigned)syscall(SYS_gettid));
    t->start(t->parameter);
    set(t, &t->ended, 1);
    return NULL;
}

/* The handle stays valid until CloseHandle. */
void *CreateThread(void *attributes, size_t stack_size, thread_start start, void *parameter, unsigned flags,
                   unsigned *thread_id)
{
    pthread_t handle;
    thread *t = calloc(1, sizeof *t);
    if (t == NULL)
        return NULL;
    t->start = start;
    t->parameter = parameter;
    pthread_mutex_init(&t->lock, NULL);
    pthread_cond_init(&t->changed, NULL);
    if (pthread_create(&handle, NULL, run, t) != 0) {
        free(t);
        return NULL;
    }
    pthread_detach(handle);
    pthread_mutex_lock(&t->lock);
    while (t->id == 0)
        pthread_cond_wait(&t->changed, &t->lock);
    pthread_mutex_unlock(&t->lock);
    if (thread_id)
        *thread_id = t->id;
    return t;
}

unsigned WaitForSingleObject(void *handle, unsigned milliseconds)
{
    thread *t = handle;
    struct timespec deadline;
    int rc = 0;
    if (t == NULL)
        return WAIT_FAILED;
    clock_gettime(CLOCK_REALTIME, &deadline);
    deadline.tv_sec += milliseconds / 1000;
    deadline.tv_nsec += (long)(milliseconds % 1000) * 1000000L;
    if (deadline.tv_nsec >= 1000000000L) {
        deadline.tv_sec++;
        deadline.tv_nsec -= 1000000000L;
    }
    pthread_mutex_lock(&t->lock);
    while (!t->ended && rc != ETIMEDOUT)
        rc = milliseconds == INFINITE ? pthread_cond_wait(&t->changed, &t->lock)
                                      : pthread_cond_timedwait(&t->changed, &t->lock, &deadline);
    rc = t->ended;
    pthread_mutex_unlock(&t->lock);
    return rc ? WAIT_OBJECT_0 : WAIT_TIMEOUT;
}

int CloseHandle(void *handle)
{
    if (handle == NULL)
        return 0;
    set(handle, &((thread *)handle)->closed, 1);
    return 1;
}
