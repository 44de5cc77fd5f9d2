/* Stand-in for winmm.dll, the Windows multimedia library: the MIDI-out calls of
   n_Interface.winmm and the mciSendString of c_PlaySound. Each call writes one line to the file
   named by DEVICE_LOG (standard error when unset) and succeeds as Windows would. */
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>

static uint32_t next_handle = 1;

static void log_line(const char *format, ...)
{
	const char *name = getenv("DEVICE_LOG");
	FILE *f = name ? fopen(name, "a") : NULL;
	va_list args;
	va_start(args, format);
	vfprintf(f ? f : stderr, format, args);
	va_end(args);
	if(f)
		fclose(f);
}

uint32_t midiOutOpen(uint32_t *handle, uint32_t device, uint32_t callback, uint32_t instance, uint32_t flags)
{
	*handle = next_handle++;
	log_line("midiOutOpen(%u, %u, %u, %u) -> %u\n", device, callback, instance, flags, *handle);
	return 0;
}

uint32_t midiOutShortMsg(uint32_t handle, uint32_t msg)
{
	log_line("midiOutShortMsg(%u, 0x%06X)\n", handle, msg);
	return 0;
}

uint32_t midiOutClose(uint32_t handle)
{
	log_line("midiOutClose(%u)\n", handle);
	return 0;
}

uint32_t mciSendStringA(const char *command, char *ret, uint32_t retLength, void *callback)
{
	log_line("mciSendStringA(%s)\n", command);
	return 0;
}
