/* Stand-in for Windows's user32 (libuser32.so beside Benchmark.exe): there is no window manager
   here, so these calls have nothing to move or scale and only report success. */
int SetWindowPos(void *window, void *insertAfter, int x, int y, int cx, int cy, unsigned int flags)
{
    return 1;
}

int SetProcessDPIAware(void)
{
    return 1;
}
