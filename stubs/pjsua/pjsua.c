/*
 * Stand-in for the pjsua stack (pjsua, pjlib, pjmedia) as libpjsua.so: not pjsua, only the calls that
 * UccSipPhone makes, under their real names, keeping their state for real. Calls fail with an error
 * status before pjsua_create, after pjsua_destroy, and from a thread that neither created the stack nor
 * called pj_thread_register. There is no network and no sound: the sound device (conference slot 0)
 * prints one line on stdout when a tone starts on it, and signal levels follow what is connected.
 */
#include <math.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define PJ_SUCCESS 0
#define PJ_EINVAL 70004
#define PJ_ENOMEM 70007
#define PJ_ETOOMANY 70010
#define PJ_EINVALIDOP 70013
#define PJ_EEXISTS 70015
#define PJSUA_INVALID_ID (-1)

#define MAX_TRANSPORTS 8
#define MAX_ACC 8
#define MAX_SLOTS 254
#define MAX_TONES 32
#define SND_DEV_COUNT 2
#define TONEGEN_VOLUME 12288

typedef struct { short freq1, freq2, on_msec, off_msec, volume, flags; } pjmedia_tone_desc;
typedef struct { unsigned port, port_range; } pjsua_transport_config;

/* A pool owns the blocks allocated from it, all freed by pjsua_destroy. */
typedef struct block { struct block *next; } block;
typedef struct pj_pool_t { struct pj_pool_t *next; block *blocks; } pj_pool_t;

/* A media port: the sound device or a tone generator; level is what it sends, 0 to 255. */
typedef struct pjmedia_port { unsigned level; unsigned tone_count; pjmedia_tone_desc tone; } pjmedia_port;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static enum { NONE, CREATED, INITIALIZED, STARTED } state;
static unsigned generation;           /* each pjsua_create makes a new PJLIB: threads register anew */
static __thread unsigned registered;  /* the generation the calling thread is known to */
static int transports[MAX_TRANSPORTS];
static struct { int used, transport, online; } accounts[MAX_ACC];
static int default_acc;
static pjsua_transport_config rtp;
static unsigned max_calls;
static int capture_dev, playback_dev;
static struct { pjmedia_port *port; float tx, rx; char sinks[MAX_SLOTS]; } slots[MAX_SLOTS];
static pjmedia_port sound_device;
static pj_pool_t *pools;

/* Takes the lock when the stack is at least at the stage and the thread is known; else returns 0. */
static int enter(int stage)
{
    pthread_mutex_lock(&lock);
    if (state >= stage && registered == generation)
        return 1;
    pthread_mutex_unlock(&lock);
    return 0;
}

static int leave(int status)
{
    pthread_mutex_unlock(&lock);
    return status;
}

static int valid_slot(int slot)
{
    return slot >= 0 && slot < MAX_SLOTS && slots[slot].port != NULL;
}

static int valid_acc(int acc)
{
    return acc >= 0 && acc < MAX_ACC && accounts[acc].used;
}

static void announce_tone(pjmedia_port *port)
{
    printf("pjsua stand-in: sound device %d plays tone %d Hz, %d ms on, %d ms off, %u time(s)\n", playback_dev,
           port->tone.freq1, port->tone.on_msec, port->tone.off_msec, port->tone_count);
    fflush(stdout);
}

int pjsua_create(void)
{
    pthread_mutex_lock(&lock);
    if (state != NONE)
        return leave(PJ_EEXISTS);
    memset(transports, 0, sizeof transports);
    memset(accounts, 0, sizeof accounts);
    memset(slots, 0, sizeof slots);
    default_acc = PJSUA_INVALID_ID;
    state = CREATED;
    registered = ++generation;
    return leave(PJ_SUCCESS);
}

int pjsua_init(const void *ua_cfg, const void *log_cfg, const void *media_cfg)
{
    if (!enter(CREATED))
        return PJ_EINVALIDOP;
    if (state != CREATED)
        return leave(PJ_EINVALIDOP);
    max_calls = 4;
    capture_dev = -1;
    playback_dev = -2;
    sound_device.level = 0;
    slots[0].port = &sound_device;
    slots[0].tx = slots[0].rx = 1.0f;
    state = INITIALIZED;
    return leave(PJ_SUCCESS);
}

int pjsua_start(void)
{
    if (!enter(INITIALIZED))
        return PJ_EINVALIDOP;
    state = STARTED;
    return leave(PJ_SUCCESS);
}

int pjsua_destroy(void)
{
    if (!enter(CREATED))
        return PJ_EINVALIDOP;
    while (pools) {
        pj_pool_t *pool = pools;
        pools = pool->next;
        while (pool->blocks) {
            block *b = pool->blocks;
            pool->blocks = b->next;
            free(b);
        }
        free(pool);
    }
    state = NONE;
    return leave(PJ_SUCCESS);
}

int pj_thread_is_registered(void)
{
    pthread_mutex_lock(&lock);
    return leave(state != NONE && registered == generation);
}

int pj_thread_register(const char *name, long *desc, void **thread)
{
    pthread_mutex_lock(&lock);
    if (state == NONE || desc == NULL || thread == NULL)
        return leave(PJ_EINVAL);
    registered = generation;
    *thread = desc;
    return leave(PJ_SUCCESS);
}

int pjsua_transport_create(int type, const pjsua_transport_config *cfg, int *p_id)
{
    if (!enter(INITIALIZED))
        return PJ_EINVALIDOP;
    for (int i = 0; i < MAX_TRANSPORTS; i++) {
        if (!transports[i]) {
            transports[i] = type;
            if (p_id)
                *p_id = i;
            return leave(PJ_SUCCESS);
        }
    }
    return leave(PJ_ETOOMANY);
}

int pjsua_transport_close(int id, int force)
{
    if (!enter(INITIALIZED))
        return PJ_EINVALIDOP;
    if (id < 0 || id >= MAX_TRANSPORTS || !transports[id])
        return leave(PJ_EINVAL);
    transports[id] = 0;
    return leave(PJ_SUCCESS);
}

int pjsua_enum_transports(int ids[], unsigned *count)
{
    if (!enter(INITIALIZED))
        return PJ_EINVALIDOP;
    unsigned n = 0;
    for (int i = 0; i < MAX_TRANSPORTS && n < *count; i++)
        if (transports[i])
            ids[n++] = i;
    *count = n;
    return leave(PJ_SUCCESS);
}

int pjsua_acc_add_local(int tid, int is_default, int *p_acc_id)
{
    if (!enter(INITIALIZED))
        return PJ_EINVALIDOP;
    if (tid < 0 || tid >= MAX_TRANSPORTS || !transports[tid])
        return leave(PJ_EINVAL);
    for (int i = 0; i < MAX_ACC; i++) {
        if (!accounts[i].used) {
            accounts[i].used = 1;
            accounts[i].transport = tid;
            accounts[i].online = 0;
            if (is_default)
                default_acc = i;
            if (p_acc_id)
                *p_acc_id = i;
            return leave(PJ_SUCCESS);
        }
    }
    return leave(PJ_ETOOMANY);
}

int pjsua_acc_get_default(void)
{
    if (!enter(INITIALIZED))
        return PJSUA_INVALID_ID;
    return leave(default_acc);
}

int pjsua_acc_set_online_status(int acc_id, int is_online)
{
    if (!enter(INITIALIZED))
        return PJ_EINVALIDOP;
    if (!valid_acc(acc_id))
        return leave(PJ_EINVAL);
    accounts[acc_id].online = is_online;
    return leave(PJ_SUCCESS);
}

int pjsua_acc_del(int acc_id)
{
    if (!enter(INITIALIZED))
        return PJ_EINVALIDOP;
    if (!valid_acc(acc_id))
        return leave(PJ_EINVAL);
    accounts[acc_id].used = 0;
    if (default_acc == acc_id)
        default_acc = PJSUA_INVALID_ID;
    return leave(PJ_SUCCESS);
}

int pjsua_enum_accounts(int ids[], unsigned *count)
{
    if (!enter(INITIALIZED))
        return PJ_EINVALIDOP;
    unsigned n = 0;
    for (int i = 0; i < MAX_ACC && n < *count; i++)
        if (accounts[i].used)
            ids[n++] = i;
    *count = n;
    return leave(PJ_SUCCESS);
}

/* The RTP port range of the media transports. */
int pjsua_media_transports_create(const pjsua_transport_config *cfg)
{
    if (!enter(INITIALIZED))
        return PJ_EINVALIDOP;
    if (cfg == NULL)
        return leave(PJ_EINVAL);
    rtp = *cfg;
    return leave(PJ_SUCCESS);
}

unsigned pjsua_call_get_max_count(void)
{
    if (!enter(INITIALIZED))
        return 0;
    return leave(max_calls);
}

/* Nothing can place or answer a call through this stand-in, so no call of the table is active. */
int pjsua_call_is_active(int call_id)
{
    if (!enter(INITIALIZED))
        return 0;
    return leave(0);
}

int pjsua_call_get_conf_port(int call_id)
{
    if (!enter(INITIALIZED))
        return PJSUA_INVALID_ID;
    return leave(PJSUA_INVALID_ID);
}

/* Nothing starts a preview here, so there is none to stop. */
int pjsua_vid_preview_stop(int id)
{
    if (!enter(INITIALIZED))
        return PJ_EINVALIDOP;
    return leave(PJ_SUCCESS);
}

int pjsua_get_snd_dev(int *capture, int *playback)
{
    if (!enter(INITIALIZED))
        return PJ_EINVALIDOP;
    *capture = capture_dev;
    *playback = playback_dev;
    return leave(PJ_SUCCESS);
}

/* -1 and -2 are the default capture and playback devices. */
int pjsua_set_snd_dev(int capture, int playback)
{
    if (!enter(INITIALIZED))
        return PJ_EINVALIDOP;
    if (capture < -1 || capture >= SND_DEV_COUNT || playback < -2 || playback >= SND_DEV_COUNT)
        return leave(PJ_EINVAL);
    capture_dev = capture;
    playback_dev = playback;
    return leave(PJ_SUCCESS);
}

pj_pool_t *pjsua_pool_create(const char *name, size_t init_size, size_t increment)
{
    if (!enter(CREATED))
        return NULL;
    pj_pool_t *pool = calloc(1, sizeof *pool);
    if (pool) {
        pool->next = pools;
        pools = pool;
    }
    leave(PJ_SUCCESS);
    return pool;
}

int pjmedia_tonegen_create(pj_pool_t *pool, unsigned clock_rate, unsigned channel_count, unsigned samples_per_frame,
                           unsigned bits_per_sample, unsigned options, pjmedia_port **p_port)
{
    if (!enter(CREATED))
        return PJ_EINVALIDOP;
    if (pool == NULL || p_port == NULL || clock_rate == 0 || channel_count == 0 || bits_per_sample != 16)
        return leave(PJ_EINVAL);
    block *b = calloc(1, sizeof(block) + sizeof(pjmedia_port));
    if (b == NULL)
        return leave(PJ_ENOMEM);
    b->next = pool->blocks;
    pool->blocks = b;
    *p_port = (pjmedia_port *)(b + 1);
    return leave(PJ_SUCCESS);
}

int pjmedia_tonegen_play(pjmedia_port *port, unsigned count, const pjmedia_tone_desc tones[], unsigned options)
{
    if (!enter(CREATED))
        return PJ_EINVALIDOP;
    if (port == NULL || count == 0 || tones == NULL)
        return leave(PJ_EINVAL);
    if (count > MAX_TONES)
        return leave(PJ_ETOOMANY);
    port->tone = tones[0];
    port->tone_count = count;
    port->level = (unsigned)(tones[0].volume ? tones[0].volume : TONEGEN_VOLUME) * 255 / 32767;
    if (state >= INITIALIZED)
        for (int i = 1; i < MAX_SLOTS; i++)
            if (slots[i].port == port && slots[i].sinks[0])
                announce_tone(port);
    return leave(PJ_SUCCESS);
}

int pjsua_conf_add_port(pj_pool_t *pool, pjmedia_port *port, int *p_id)
{
    if (!enter(INITIALIZED))
        return PJ_EINVALIDOP;
    if (port == NULL)
        return leave(PJ_EINVAL);
    for (int i = 1; i < MAX_SLOTS; i++) {
        if (slots[i].port == NULL) {
            memset(&slots[i], 0, sizeof slots[i]);
            slots[i].port = port;
            slots[i].tx = slots[i].rx = 1.0f;
            if (p_id)
                *p_id = i;
            return leave(PJ_SUCCESS);
        }
    }
    return leave(PJ_ETOOMANY);
}

int pjsua_conf_connect(int source, int sink)
{
    if (!enter(INITIALIZED))
        return PJ_EINVALIDOP;
    if (!valid_slot(source) || !valid_slot(sink))
        return leave(PJ_EINVAL);
    slots[source].sinks[sink] = 1;
    if (sink == 0 && slots[source].port->tone_count)
        announce_tone(slots[source].port);
    return leave(PJ_SUCCESS);
}

static int adjust_level(int slot, float level, int tx)
{
    if (!enter(INITIALIZED))
        return PJ_EINVALIDOP;
    if (!valid_slot(slot) || level < 0)
        return leave(PJ_EINVAL);
    if (tx)
        slots[slot].tx = level;
    else
        slots[slot].rx = level;
    return leave(PJ_SUCCESS);
}

/* The bridge's signal toward the port. */
int pjsua_conf_adjust_tx_level(int slot, float level)
{
    return adjust_level(slot, level, 1);
}

/* The port's signal into the bridge. */
int pjsua_conf_adjust_rx_level(int slot, float level)
{
    return adjust_level(slot, level, 0);
}

static unsigned clamp_level(float level)
{
    return level > 255.0f ? 255u : (unsigned)level;
}

/* Under the lock: tx is the loudest source connected to the slot, rx what the slot's port sends. */
static void levels(int slot, unsigned *tx, unsigned *rx)
{
    float loudest = 0.0f;
    for (int i = 0; i < MAX_SLOTS; i++)
        if (slots[i].port && slots[i].sinks[slot] && slots[i].port->level * slots[i].rx > loudest)
            loudest = slots[i].port->level * slots[i].rx;
    *tx = clamp_level(loudest * slots[slot].tx);
    *rx = clamp_level(slots[slot].port->level * slots[slot].rx);
}

int pjsua_conf_get_signal_level(int slot, unsigned *tx_level, unsigned *rx_level)
{
    if (!enter(INITIALIZED))
        return PJ_EINVALIDOP;
    if (!valid_slot(slot))
        return leave(PJ_EINVAL);
    levels(slot, tx_level, rx_level);
    return leave(PJ_SUCCESS);
}

static double decibels(unsigned level)
{
    return level ? 20.0 * log10(level / 255.0) : -96.0;
}

/* Levels in dB of full scale; the stand-in's signals are steady, so the average is also the peak. */
int pjsua_conf_get_signal_level_avg(int slot, double *tx_db, double *rx_db, double *tx_db_peak, double *rx_db_peak,
                                    unsigned *tx_peak, unsigned *rx_peak)
{
    if (!enter(INITIALIZED))
        return PJ_EINVALIDOP;
    if (!valid_slot(slot))
        return leave(PJ_EINVAL);
    levels(slot, tx_peak, rx_peak);
    *tx_db = *tx_db_peak = decibels(*tx_peak);
    *rx_db = *rx_db_peak = decibels(*rx_peak);
    return leave(PJ_SUCCESS);
}
