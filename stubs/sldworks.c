/* Stand-in for the SolidWorks application process (a CAD system is not rebuilt here): the benchmark
   finds it by its name, sldworks, and it runs until the stand-in's ExitApp closes its input. */
#include <stdio.h>

int main(void)
{
    while (getchar() != EOF)
    {
    }
    return 0;
}
