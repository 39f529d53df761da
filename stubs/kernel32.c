/*
 * Stand-in for the few kernel32 calls of src/ValraNo/TMemoryMap.cs, for Linux under Mono
 * (libkernel32.so). Not the Windows library: named shared memory and named mutexes between
 * processes, built on files in /dev/shm and flock().
 *
 * A block is a file /dev/shm/<name>; every process that has it open holds a shared flock on it,
 * so a block that nobody holds (all closed or killed) is taken as new again, as on Windows.
 * A mutex is a flock on /dev/shm/<name>.lock, taken once per process, with a per-process owner
 * thread and recursion count in front of it: recursive for its owner, a release by a non-owner
 * is ignored, and the kernel frees it when the owner process ends, killed or not.
 * Names hold '/' (they hold the working folder): each '/' becomes '_'.
 */
#include <errno.h>
#include <fcntl.h>
#include <stdio.h>
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <sys/file.h>
#include <sys/mman.h>
#include <sys/stat.h>
#include <unistd.h>

#define ERROR_ALREADY_EXISTS 183
#define MAGIC_MAP 0x4d415031
#define MAGIC_MUTEX 0x4d545831

/* Mono reads a returned SafeWaitHandle as its own record: the first 32 bits stay 0 and the
 * memory is never freed. */
typedef struct handle {
	uint32_t zero;
	uint32_t magic;
	int fd;
	size_t size;
	struct kmutex *mutex;
} handle;

typedef struct kmutex {
	char name[600];
	int fd;
	int refs;
	int count;
	pthread_t owner;
	struct kmutex *next;
} kmutex;

typedef struct view {
	void *addr;
	size_t size;
	struct view *next;
} view;

static pthread_mutex_t g = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t freed = PTHREAD_COND_INITIALIZER;
static kmutex *mutexes;
static view *views;

static void shm_path(char *out, size_t len, const char *name, const char *suffix)
{
	char *p;
	snprintf(out, len, "/dev/shm/%s%s", name, suffix);
	for (p = out + 9; *p; p++)
		if (*p == '/')
			*p = '_';
}

handle *CreateFileMapping(void *hFile, void *attributes, int protect, int sizeHigh, int sizeLow, const char *name)
{
	char path[600];
	struct stat st;
	handle *h;
	int exists;
	int fd;

	shm_path(path, sizeof path, name, "");
	fd = open(path, O_RDWR | O_CREAT, 0666);
	if (fd < 0)
		return NULL;
	exists = flock(fd, LOCK_EX | LOCK_NB) != 0;
	if (!exists)
	{
		/* nobody holds it: a new block, or a stale one left by ended processes */
		if (ftruncate(fd, 0) != 0 || ftruncate(fd, sizeLow) != 0)
		{
			close(fd);
			return NULL;
		}
	}
	flock(fd, LOCK_SH);
	fstat(fd, &st);
	h = calloc(1, sizeof *h);
	h->magic = MAGIC_MAP;
	h->fd = fd;
	h->size = st.st_size;
	errno = exists ? ERROR_ALREADY_EXISTS : 0;
	return h;
}

void *MapViewOfFile(handle *h, int access, int offsetHigh, int offsetLow, int bytes)
{
	view *v;
	size_t size = bytes ? (size_t)bytes : h->size;
	void *addr = mmap(NULL, size, PROT_READ | PROT_WRITE, MAP_SHARED, h->fd, offsetLow);
	if (addr == MAP_FAILED)
		return NULL;
	v = malloc(sizeof *v);
	v->addr = addr;
	v->size = size;
	pthread_mutex_lock(&g);
	v->next = views;
	views = v;
	pthread_mutex_unlock(&g);
	return addr;
}

int UnmapViewOfFile(void *addr)
{
	view **p;
	pthread_mutex_lock(&g);
	for (p = &views; *p; p = &(*p)->next)
	{
		if ((*p)->addr == addr)
		{
			view *v = *p;
			*p = v->next;
			munmap(v->addr, v->size);
			free(v);
			pthread_mutex_unlock(&g);
			return 1;
		}
	}
	pthread_mutex_unlock(&g);
	return 0;
}

handle *CreateMutexUtf8(void *attributes, int initialOwner, const char *name);
int ReleaseMutex(handle *h);
unsigned int WaitForSingleObject(handle *h, int ms);

int CloseHandle(handle *h)
{
	if (h == NULL)
		return 0;
	if (h->magic == MAGIC_MAP)
	{
		close(h->fd);
		h->magic = 0;
		free(h);
		return 1;
	}
	if (h->magic == MAGIC_MUTEX)
	{
		pthread_mutex_lock(&g);
		if (--h->mutex->refs == 0 && h->mutex->count == 0)
		{
			close(h->mutex->fd);
			h->mutex->fd = -1;
		}
		h->magic = 0;
		pthread_mutex_unlock(&g);
		return 1;
	}
	return 0;
}

handle *CreateMutexUtf8(void *attributes, int initialOwner, const char *name)
{
	char path[600];
	handle *h;
	kmutex *m;

	shm_path(path, sizeof path, name, ".lock");
	pthread_mutex_lock(&g);
	for (m = mutexes; m; m = m->next)
		if (strcmp(m->name, path) == 0)
			break;
	if (m == NULL)
	{
		m = calloc(1, sizeof *m);
		snprintf(m->name, sizeof m->name, "%s", path);
		m->fd = -1;
		m->next = mutexes;
		mutexes = m;
	}
	if (m->fd < 0)
		m->fd = open(path, O_RDWR | O_CREAT, 0666);
	if (m->fd < 0)
	{
		pthread_mutex_unlock(&g);
		return NULL;
	}
	m->refs++;
	pthread_mutex_unlock(&g);
	h = calloc(1, sizeof *h);
	h->magic = MAGIC_MUTEX;
	h->mutex = m;
	if (initialOwner)
		WaitForSingleObject(h, -1);
	errno = 0;
	return h;
}

/* The name arrives as UTF-16 (CharSet.Unicode). */
handle *CreateMutex(void *attributes, int initialOwner, const uint16_t *name)
{
	char utf8[512];
	size_t n = 0;
	for (; *name && n < sizeof utf8 - 4; name++)
	{
		uint32_t c = *name;
		if (c >= 0xd800 && c < 0xdc00 && name[1] >= 0xdc00 && name[1] < 0xe000)
		{
			c = 0x10000 + ((c - 0xd800) << 10) + (name[1] - 0xdc00);
			name++;
		}
		if (c < 0x80)
			utf8[n++] = c;
		else if (c < 0x800)
		{
			utf8[n++] = 0xc0 | (c >> 6);
			utf8[n++] = 0x80 | (c & 0x3f);
		}
		else if (c < 0x10000)
		{
			utf8[n++] = 0xe0 | (c >> 12);
			utf8[n++] = 0x80 | ((c >> 6) & 0x3f);
			utf8[n++] = 0x80 | (c & 0x3f);
		}
		else
		{
			utf8[n++] = 0xf0 | (c >> 18);
			utf8[n++] = 0x80 | ((c >> 12) & 0x3f);
			utf8[n++] = 0x80 | ((c >> 6) & 0x3f);
			utf8[n++] = 0x80 | (c & 0x3f);
		}
	}
	utf8[n] = 0;
	return CreateMutexUtf8(attributes, initialOwner, utf8);
}

/* Only INFINITE waits are used. Returns WAIT_OBJECT_0. */
unsigned int WaitForSingleObject(handle *h, int ms)
{
	kmutex *m;
	pthread_t self = pthread_self();
	if (h == NULL || h->magic != MAGIC_MUTEX)
		return 0xffffffff;
	m = h->mutex;
	pthread_mutex_lock(&g);
	while (m->count > 0 && !pthread_equal(m->owner, self))
		pthread_cond_wait(&freed, &g);
	m->owner = self;
	if (m->count++ > 0)
	{
		pthread_mutex_unlock(&g);
		return 0;
	}
	pthread_mutex_unlock(&g);
	while (flock(m->fd, LOCK_EX) != 0 && errno == EINTR)
		;
	return 0;
}

int ReleaseMutex(handle *h)
{
	kmutex *m;
	if (h == NULL || h->magic != MAGIC_MUTEX)
		return 0;
	m = h->mutex;
	pthread_mutex_lock(&g);
	if (m->count == 0 || !pthread_equal(m->owner, pthread_self()))
	{
		pthread_mutex_unlock(&g);
		return 0;
	}
	if (--m->count == 0)
	{
		flock(m->fd, LOCK_UN);
		if (m->refs == 0)
		{
			close(m->fd);
			m->fd = -1;
		}
		pthread_cond_broadcast(&freed);
	}
	pthread_mutex_unlock(&g);
	return 1;
}
