/* Stand-in for CH375DLL.dll, the Windows library of the CH375 USB chip, as n_Interface.ch375
   calls it. Each call writes one line to the file named by DEVICE_LOG (standard error when
   unset) and succeeds; ReadData gives back the bytes that the last WriteData took. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

static unsigned char data[0x10000];
static uint32_t length;

/* Writes "name(index)", or "name(index, bytes in hex)" when buf is given. */
static void log_line(const char *name, uint32_t index, const unsigned char *buf, uint32_t n)
{
	const char *file = getenv("DEVICE_LOG");
	FILE *f = file ? fopen(file, "a") : NULL;
	FILE *out = f ? f : stderr;
	fprintf(out, "%s(%u%s", name, index, buf ? "," : "");
	for(uint32_t i = 0; buf && i < n; i++)
		fprintf(out, " %02X", buf[i]);
	fprintf(out, ")\n");
	if(f)
		fclose(f);
}

uint32_t CH375OpenDevice(uint32_t index)
{
	log_line("CH375OpenDevice", index, NULL, 0);
	return index + 1;
}

uint32_t CH375ResetDevice(uint32_t index)
{
	log_line("CH375ResetDevice", index, NULL, 0);
	return 1;
}

void CH375CloseDevice(uint32_t index)
{
	log_line("CH375CloseDevice", index, NULL, 0);
}

uint32_t CH375SetTimeout(uint32_t index, uint32_t writeTimeout, uint32_t readTimeout)
{
	log_line("CH375SetTimeout", index, NULL, 0);
	return 1;
}

uint32_t CH375Abort(uint32_t index)
{
	log_line("CH375Abort", index, NULL, 0);
	return 1;
}

uint32_t CH375WriteData(uint32_t index, unsigned char *buf, uint32_t *ioLength)
{
	length = *ioLength < sizeof data ? *ioLength : sizeof data;
	memcpy(data, buf, length);
	*ioLength = length;
	log_line("CH375WriteData", index, buf, length);
	return 1;
}

uint32_t CH375ReadData(uint32_t index, unsigned char *buf, uint32_t *ioLength)
{
	if(*ioLength > length)
		*ioLength = length;
	memcpy(buf, data, *ioLength);
	log_line("CH375ReadData", index, buf, *ioLength);
	return 1;
}
