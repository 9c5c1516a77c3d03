/* Stand-in for Windows' wininet.dll, as libwininet.so: InternetGetConnectedState reports whether
 * a network interface other than loopback is up on this machine. */
#include <stddef.h>
#include <ifaddrs.h>
#include <net/if.h>

#define INTERNET_CONNECTION_LAN 2

int InternetGetConnectedState(int *flags, int reserved)
{
    struct ifaddrs *list, *entry;
    int connected = 0;

    (void)reserved;
    if (getifaddrs(&list) != 0)
        return 0;
    for (entry = list; entry != NULL; entry = entry->ifa_next)
        if ((entry->ifa_flags & IFF_UP) && (entry->ifa_flags & IFF_RUNNING) && !(entry->ifa_flags & IFF_LOOPBACK))
            connected = 1;
    freeifaddrs(list);
    if (flags != NULL)
        *flags = connected ? INTERNET_CONNECTION_LAN : 0;
    return connected;
}
