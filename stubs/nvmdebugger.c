/*
 * Stand-in for nvmdebugger.exe, the BIOS simulator that runs the emulated unit on the other side
 * of the shared block. Not the unit: a plain program that attaches to the block
 * "MCX<working folder>_<session>" through the kernel32 stand-in and, about every 100 ms, answers
 * the window's inputs at TEmulationIO's offsets: the time since it started, DO = DI, AO = AI,
 * LED1-3 = DI1-3, buzzer while a key is held, key LEDs = held keys, brightness 100, channel type
 * codes 0, and a screen drawn from DI, AI1 and the keys. With [Simulator] MCXWebPort set in
 * Simulation_<session>.dat it serves a log on 127.0.0.1 at that port. It runs until killed.
 */
#include <arpa/inet.h>
#include <ctype.h>
#include <netinet/in.h>
#include <poll.h>
#include <signal.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/socket.h>
#include <time.h>
#include <unistd.h>

typedef struct handle handle;
handle *CreateFileMapping(uint32_t hFile, void *attributes, int protect, int sizeHigh, int sizeLow, const char *name);
void *MapViewOfFile(handle *h, int access, int offsetHigh, int offsetLow, int bytes);
handle *CreateMutexUtf8(void *attributes, int initialOwner, const char *name);
int ReleaseMutex(handle *h);
unsigned int WaitForSingleObject(handle *h, int ms);

#define HEADER 8 /* TSharedMemory: attached processes, size */
#define BLOCK_SIZE 51200
#define T_SEC 1
#define T_MS 5
#define DI 7
#define DO 39
#define AI 71
#define AO 199
#define AI_TYPE 327
#define AO_TYPE 359
#define LEDS 807
#define BUZZER 810
#define PIXELS 811
#define KEYS 33579
#define KEY_LEDS 33583
#define BRIGHTNESS 33608
#define MAX_CLIENTS 16

static unsigned char *mem;

static int32_t get32(int offset)
{
	int32_t v;
	memcpy(&v, mem + HEADER + offset, 4);
	return v;
}

static void put32(int offset, int32_t v)
{
	memcpy(mem + HEADER + offset, &v, 4);
}

static void pixel(int x, int y, int on)
{
	mem[HEADER + PIXELS + 256 * y + x] = on ? 1 : 0;
}

static void box(int x0, int y0, int w, int h, int fill)
{
	int x, y;
	for (y = y0; y < y0 + h; y++)
		for (x = x0; x < x0 + w; x++)
			if (fill || y == y0 || y == y0 + h - 1 || x == x0 || x == x0 + w - 1)
				pixel(x, y, 1);
}

/* The unit's screen: DI1-8 as boxes, AI1 as a bar, held keys as boxes, a running dot. */
static void draw(long seconds)
{
	int i, ai1;
	memset(mem + HEADER + PIXELS, 0, 256 * 128);
	box(0, 0, 128, 64, 0);
	for (i = 0; i < 8; i++)
		box(4 + 15 * i, 4, 11, 11, mem[HEADER + DI + i] != 0);
	ai1 = get32(AI);
	ai1 = ai1 < 0 ? 0 : ai1 % 121;
	box(4, 22, 120, 10, 0);
	if (ai1 > 0)
		box(4, 22, ai1, 10, 1);
	for (i = 0; i < 6; i++)
		box(4 + 15 * i, 40, 11, 11, (get32(KEYS) >> i) & 1);
	pixel(4 + seconds % 120, 58, 1);
}

static void tick(long ms)
{
	int i;
	uint32_t sec = ms / 1000;
	uint16_t msec = ms % 1000;
	memcpy(mem + HEADER + T_SEC, &sec, 4);
	memcpy(mem + HEADER + T_MS, &msec, 2);
	for (i = 0; i < 32; i++)
	{
		mem[HEADER + DO + i] = mem[HEADER + DI + i];
		put32(AO + 4 * i, get32(AI + 4 * i));
		mem[HEADER + AI_TYPE + i] = 0;
		mem[HEADER + AO_TYPE + i] = 0;
	}
	for (i = 0; i < 3; i++)
		mem[HEADER + LEDS + i] = mem[HEADER + DI + i];
	mem[HEADER + BUZZER] = get32(KEYS) != 0;
	put32(KEY_LEDS, get32(KEYS));
	mem[HEADER + BRIGHTNESS] = 100;
	draw(sec);
}

/* [Simulator] MCXWebPort of Simulation_<session>.dat, 0 when absent. */
static int web_port(int session)
{
	char name[64], line[512];
	int inSection = 0, port = 0;
	FILE *f;
	snprintf(name, sizeof name, "Simulation_%d.dat", session);
	f = fopen(name, "r");
	if (f == NULL)
		return 0;
	while (fgets(line, sizeof line, f))
	{
		char *s = line, *eq;
		while (isspace((unsigned char)*s))
			s++;
		if (*s == '[')
			inSection = strncasecmp(s, "[Simulator]", 11) == 0;
		else if (inSection && (eq = strchr(s, '=')) != NULL)
		{
			char *e = eq;
			while (e > s && isspace((unsigned char)e[-1]))
				e--;
			if (e - s == 10 && strncasecmp(s, "MCXWebPort", 10) == 0)
				port = atoi(eq + 1);
		}
	}
	fclose(f);
	return port;
}

static int listen_on(int port)
{
	struct sockaddr_in a;
	int one = 1;
	int s = socket(AF_INET, SOCK_STREAM, 0);
	setsockopt(s, SOL_SOCKET, SO_REUSEADDR, &one, sizeof one);
	memset(&a, 0, sizeof a);
	a.sin_family = AF_INET;
	a.sin_port = htons(port);
	a.sin_addr.s_addr = htonl(INADDR_LOOPBACK);
	if (bind(s, (struct sockaddr *)&a, sizeof a) != 0 || listen(s, 8) != 0)
	{
		perror("MCXWeb");
		close(s);
		return -1;
	}
	return s;
}

static void status_line(char *out, size_t len, long ms)
{
	int i, n;
	n = snprintf(out, len, "%ld.%ld DI=", ms / 1000, (ms / 100) % 10);
	for (i = 0; i < 8; i++)
		n += snprintf(out + n, len - n, "%d", mem[HEADER + DI + i] != 0);
	snprintf(out + n, len - n, " AI1=%d AI2=%d AI3=%d AI4=%d\r\n", get32(AI), get32(AI + 4), get32(AI + 8), get32(AI + 12));
}

static long now_ms(void)
{
	struct timespec t;
	clock_gettime(CLOCK_MONOTONIC, &t);
	return t.tv_sec * 1000L + t.tv_nsec / 1000000;
}

int main(int argc, char **argv)
{
	char cwd[400], name[512], mutexName[520], line[256];
	int session = 1, i, j, port, server = -1, clients[MAX_CLIENTS], nclients = 0;
	long start, lastLog = 0;
	handle *map, *mutex;

	signal(SIGPIPE, SIG_IGN);
	for (i = 0; i < argc; i++)
	{
		printf("arg %d: %s\n", i, argv[i]);
		if (strcmp(argv[i], "-session") == 0 && i + 1 < argc)
			session = atoi(argv[i + 1]);
	}
	fflush(stdout);

	/* The block's name as TEmulationIO.Connect makes it: \ : and space removed. */
	if (getcwd(cwd, sizeof cwd) == NULL)
		return 1;
	snprintf(line, sizeof line, "_%d", session);
	for (i = 0, j = 0, name[j++] = 'M', name[j++] = 'C', name[j++] = 'X'; cwd[i]; i++)
		if (cwd[i] != '\\' && cwd[i] != ':' && cwd[i] != ' ')
			name[j++] = cwd[i];
	name[j] = 0;
	strcat(name, line);
	snprintf(mutexName, sizeof mutexName, "%s_mutex", name);

	/* Attach as TSharedMemory.CreateSharedMemory does. */
	mutex = CreateMutexUtf8(NULL, 0, mutexName);
	WaitForSingleObject(mutex, -1);
	map = CreateFileMapping(0xFFFFFFFF, NULL, 4, 0, BLOCK_SIZE + HEADER, name);
	if (map == NULL || (mem = MapViewOfFile(map, 2, 0, 0, 0)) == NULL)
	{
		fprintf(stderr, "cannot attach to %s\n", name);
		return 1;
	}
	if (*(int32_t *)(mem + 4) == 0)
		*(int32_t *)(mem + 4) = BLOCK_SIZE;
	(*(int32_t *)mem)++;
	ReleaseMutex(mutex);
	printf("attached to %s\n", name);
	fflush(stdout);

	port = web_port(session);
	if (port != 0)
		server = listen_on(port);

	start = now_ms();
	for (;;)
	{
		struct pollfd p;
		long ms = now_ms() - start;

		WaitForSingleObject(mutex, -1);
		tick(ms);
		status_line(line, sizeof line, ms);
		ReleaseMutex(mutex);

		if (ms - lastLog >= 1000)
		{
			lastLog = ms;
			for (i = 0; i < nclients; i++)
				if (send(clients[i], line, strlen(line), 0) < 0)
				{
					close(clients[i]);
					clients[i--] = clients[--nclients];
				}
		}

		if (server < 0)
		{
			usleep(100000);
			continue;
		}
		p.fd = server;
		p.events = POLLIN;
		if (poll(&p, 1, 100) > 0)
		{
			char request[1024], page[512];
			int c = accept(server, NULL, NULL), n;
			if (c < 0)
				continue;
			n = recv(c, request, sizeof request - 1, 0);
			request[n > 0 ? n : 0] = 0;
			if (strstr(request, "GET /cgi-bin/mcxweblog.cgi") == request && nclients < MAX_CLIENTS)
			{
				const char *head = "HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\n\r\n";
				send(c, head, strlen(head), 0);
				clients[nclients++] = c;
			}
			else
			{
				n = snprintf(page, sizeof page, "<html><body><h1>Unit %d</h1><pre>%s</pre></body></html>", session, line);
				snprintf(request, sizeof request, "HTTP/1.1 200 OK\r\nContent-Type: text/html\r\nContent-Length: %d\r\nConnection: close\r\n\r\n%s", n, page);
				send(c, request, strlen(request), 0);
				close(c);
			}
		}
	}
}
