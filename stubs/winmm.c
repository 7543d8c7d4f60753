/* Stand-in for winmm's multimedia timer (timeSetEvent / timeKillEvent) that
 * CommonLibs.MultimediaTimer calls, for Mono on Linux: each event runs on its own thread and calls
 * back every msDelay milliseconds (TIME_PERIODIC, bit 0 of eventType) or once. */
#include <pthread.h>
#include <stdlib.h>
#include <time.h>

typedef void (*timer_callback)(unsigned id, unsigned msg, unsigned *user, unsigned r1, unsigned r2);

typedef struct timer_event {
    unsigned id, delay, periodic;
    volatile int stop;
    timer_callback callback;
    unsigned *user;
    pthread_t thread;
    struct timer_event *next;
} timer_event;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static timer_event *events;
static unsigned next_id = 1;

static void add_ms(struct timespec *t, unsigned ms)
{
    t->tv_sec += ms / 1000;
    t->tv_nsec += (long)(ms % 1000) * 1000000L;
    if (t->tv_nsec >= 1000000000L) { t->tv_sec++; t->tv_nsec -= 1000000000L; }
}

static void *run(void *arg)
{
    timer_event *e = arg;
    struct timespec due;
    clock_gettime(CLOCK_MONOTONIC, &due);
    do {
        add_ms(&due, e->delay);
        while (clock_nanosleep(CLOCK_MONOTONIC, TIMER_ABSTIME, &due, NULL) != 0) { }
        if (e->stop) break;
        e->callback(e->id, 0, e->user, 0, 0);
    } while (e->periodic && !e->stop);
    pthread_mutex_lock(&lock);
    for (timer_event **p = &events; *p; p = &(*p)->next) {
        if (*p == e) { *p = e->next; break; }
    }
    pthread_mutex_unlock(&lock);
    free(e);
    return NULL;
}

unsigned timeSetEvent(unsigned delay, unsigned resolution, timer_callback callback, unsigned *user, unsigned type)
{
    (void)resolution;
    timer_event *e = calloc(1, sizeof *e);
    if (e == NULL || callback == NULL) { free(e); return 0; }
    e->delay = delay > 0 ? delay : 1;
    e->periodic = type & 1;
    e->callback = callback;
    e->user = user;
    pthread_mutex_lock(&lock);
    e->id = next_id++;
    e->next = events;
    events = e;
    pthread_mutex_unlock(&lock);
    if (pthread_create(&e->thread, NULL, run, e) != 0) return 0;
    pthread_detach(e->thread);
    return e->id;
}

void timeKillEvent(unsigned id)
{
    pthread_mutex_lock(&lock);
    for (timer_event **p = &events; *p; p = &(*p)->next) {
        if ((*p)->id == id) { (*p)->stop = 1; break; }
    }
    pthread_mutex_unlock(&lock);
}
