/*
 * Stand-in for the Windows libraries User32.dll (GetKeyboardState, ToAscii) and Kernel32.dll
 * (QueryPerformanceCounter, QueryPerformanceFrequency) that GUITools and HiPerfTimer import.
 * The build compiles it with gcc into libveltadexwin32.so; VeltaDex.dll.config maps both DLL
 * names to it.
 */
#include <stdint.h>
#include <string.h>
#include <time.h>

#define VK_SHIFT 0x10

/* Counts are nanoseconds of the monotonic clock. */
int QueryPerformanceFrequency(int64_t *frequency)
{
    *frequency = 1000000000LL;
    return 1;
}

int QueryPerformanceCounter(int64_t *count)
{
    struct timespec now;

    if (clock_gettime(CLOCK_MONOTONIC, &now) != 0)
        return 0;
    *count = (int64_t)now.tv_sec * 1000000000LL + now.tv_nsec;
    return 1;
}

/* No keyboard is read here: every key is reported up. */
int GetKeyboardState(uint8_t *keyState)
{
    memset(keyState, 0, 256);
    return 1;
}

/* Letters, digits and space give their character (letters upper case while VK_SHIFT is down);
   every other key gives none. */
int ToAscii(int virtualKey, int scanCode, const uint8_t *keyState, uint8_t *chars, int flags)
{
    if (virtualKey >= 'A' && virtualKey <= 'Z')
        chars[0] = (keyState[VK_SHIFT] & 0x80) ? virtualKey : virtualKey + ('a' - 'A');
    else if ((virtualKey >= '0' && virtualKey <= '9') || virtualKey == ' ')
        chars[0] = virtualKey;
    else
        return 0;
    return 1;
}
