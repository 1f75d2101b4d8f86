#!/usr/bin/env bash
# Stand-in for a network with a switch on it, which this machine lacks. It builds the pcap_open
# stand-in (libpcap.so) and the solution, makes two network namespaces joined by a veth pair,
# starts the stand-in switch (SwitchStandIn) on the far end, runs the given command in the
# program's namespace, where the only adapters are lo and the near end, then removes all it made.
# Usage, as root: bash stubs/run-here.sh COMMAND [ARGUMENTS...]
set -u
here=$(cd "$(dirname "$0")" && pwd)
program_ns=flexswitch-program
switch_ns=flexswitch-switch

if ! command -v ip >/dev/null || [ ! -e /usr/include/pcap/pcap.h ]; then
    apt-get update && apt-get install -y libpcap-dev iproute2 || exit 1
fi
mkdir -p "$here/bin"
gcc -shared -fPIC -o "$here/bin/libpcap.so" "$here/pcap_open.c" -l:libpcap.so.0.8 || exit 1
dotnet build "$here/.." --nologo -v quiet || exit 1

clean_up() {
    [ -n "${switch_pid:-}" ] && kill "$switch_pid" 2>/dev/null && wait "$switch_pid" 2>/dev/null
    ip netns delete "$program_ns" 2>/dev/null
    ip netns delete "$switch_ns" 2>/dev/null
    rm -f "${switch_log:-}"
}
clean_up
switch_log=$(mktemp)
trap clean_up EXIT
ip netns add "$program_ns" && ip netns add "$switch_ns" || exit 1
ip link add fsc-program netns "$program_ns" address 02:00:00:00:00:01 \
    type veth peer name fsc-switch netns "$switch_ns" address 38:b1:9e:00:00:01 || exit 1
for ns in "$program_ns" "$switch_ns"; do
    # No IPv6 frames of the kernel's own: sent from the switch's MAC with zeros at bytes 16-17
    # and 26-27, as link-local ones can be, they would pass for GetId replies.
    ip netns exec "$ns" sysctl -qw net.ipv6.conf.all.disable_ipv6=1 net.ipv6.conf.default.disable_ipv6=1
    ip -n "$ns" link set lo up
done
ip -n "$program_ns" address add 192.0.2.1/24 dev fsc-program
ip -n "$program_ns" link set fsc-program up
ip -n "$switch_ns" link set fsc-switch up

ip netns exec "$switch_ns" dotnet "$here/SwitchStandIn/bin/Debug/net10.0/SwitchStandIn.dll" fsc-switch >"$switch_log" 2>&1 &
switch_pid=$!
for _ in $(seq 100); do
    grep -q capturing "$switch_log" && break
    kill -0 "$switch_pid" 2>/dev/null || break
    sleep 0.1
done
grep -q capturing "$switch_log" || { echo "the stand-in switch did not start:"; cat "$switch_log"; exit 1; }

ip netns exec "$program_ns" env LD_LIBRARY_PATH="$here/bin" "$@"
