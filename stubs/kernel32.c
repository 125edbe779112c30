/* Stand-in for Windows' KERNEL32 performance counter, for mono on Linux.
   It exports only the two functions that Counter.cs imports. */
#include <stdint.h>
#include <time.h>

#define TICKS_PER_SECOND 10000000

int QueryPerformanceFrequency(int64_t *lpFrequency)
{
    *lpFrequency = TICKS_PER_SECOND;
    return 1;
}

int QueryPerformanceCounter(int64_t *lpPerformanceCount)
{
    struct timespec now;
    if (clock_gettime(CLOCK_MONOTONIC, &now) != 0)
        return 0;
    *lpPerformanceCount = (int64_t)now.tv_sec * TICKS_PER_SECOND + now.tv_nsec / (1000000000 / TICKS_PER_SECOND);
    return 1;
}
