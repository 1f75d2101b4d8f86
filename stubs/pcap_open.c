/*
 * Stand-in for pcap_open, the capture driver's open call that Npcap has and Debian's libpcap
 * lacks. Built as libpcap.so and linked against libpcap.so.0.8, so every other call reaches the
 * real libpcap. It opens a local device only: the remote-capture flags mean nothing there.
 */
#include <stdio.h>
#include <pcap/pcap.h>

pcap_t *pcap_open(const char *source, int snaplen, int flags, int read_timeout,
    struct pcap_rmtauth *auth, char *errbuf)
{
    pcap_t *handle = pcap_create(source, errbuf);
    if (handle == NULL)
    {
        return NULL;
    }
    pcap_set_snaplen(handle, snaplen);
    pcap_set_promisc(handle, (flags & PCAP_OPENFLAG_PROMISCUOUS) != 0);
    pcap_set_timeout(handle, read_timeout);
    if (pcap_activate(handle) < 0)
    {
        snprintf(errbuf, PCAP_ERRBUF_SIZE, "%s", pcap_geterr(handle));
        pcap_close(handle);
        return NULL;
    }
    return handle;
}
