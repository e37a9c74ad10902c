/* Stand-in for the camera emulator process: a native program named In-Sight.exe that runs until it
   is ended. The add-in finds it by its process name and ends it when Integrated Vision closes. */
#include <unistd.h>

int main(void)
{
    for (;;)
        pause();
}
