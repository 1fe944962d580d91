/* Stand-in for the agent's tray program: a native process that waits until it is killed. */
#include <unistd.h>

int main(void)
{
    for (;;)
    {
        pause();
    }
}
