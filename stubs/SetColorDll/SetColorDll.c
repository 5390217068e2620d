/* Stand-in for the monitor panel's driver library SetColorDll.dll (a device, not rebuilt here).
 * It exports, with the C calling convention, only what the programs call, and prints each call
 * on a line of its own, its name then its arguments, since no panel here shows the effect. */
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>

static void say(const char *format, ...)
{
    va_list args;
    va_start(args, format);
    vprintf(format, args);
    va_end(args);
    putchar('\n');
    fflush(stdout);
}

/* The number in the environment variable name, 0 when unset. */
static unsigned long from_environment(const char *name)
{
    const char *value = getenv(name);
    return value ? strtoul(value, NULL, 10) : 0;
}

void EnterColorObject(void) { say("EnterColorObject"); }

void ExitColorObject(void) { say("ExitColorObject"); }

uint32_t GetDeviceID(void)
{
    say("GetDeviceID");
    return (uint32_t)from_environment("SETCOLOR_DEVICE_ID");
}

/* A C# bool arrives as a 4-byte int. */
int SetColor_Enhance(int bEnhance)
{
    say("SetColor_Enhance %d", bEnhance);
    return 1;
}

int SetColor_Adjust(uint32_t uColorTemp, uint32_t uColorBlue)
{
    say("SetColor_Adjust %u %u", uColorTemp, uColorBlue);
    return 1;
}

int GetPanelVendor(void)
{
    say("GetPanelVendor");
    return (int)from_environment("SETCOLOR_PANEL_VENDOR");
}

/* The path arrives as UTF-16 units; it is printed as UTF-8. */
int InstallProfile(const uint16_t *cIcmFilePath)
{
    printf("InstallProfile ");
    for (; *cIcmFilePath; cIcmFilePath++) {
        unsigned unit = *cIcmFilePath;
        if (unit < 0x80)
            putchar(unit);
        else if (unit < 0x800)
            printf("%c%c", 0xC0 | unit >> 6, 0x80 | (unit & 0x3F));
        else
            printf("%c%c%c", 0xE0 | unit >> 12, 0x80 | (unit >> 6 & 0x3F), 0x80 | (unit & 0x3F));
    }
    say("");
    return 1;
}
