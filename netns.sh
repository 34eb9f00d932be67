#!/usr/bin/env bash
# Runs a command, as root, in a network namespace of its own: loopback up, and a veth pair whose
# end v0 holds 10.77.0.1/24, the program's NIC, and the default route. The stand-in devices take
# loopback addresses (127.0.0.2, ...); a datagram to any other address goes down v0 and is dropped
# at v1, so nothing leaves the namespace.
if [ "$1" != --inside ]; then exec unshare -n bash "$0" --inside "$@"; fi
shift
ip link set lo up
ip link add v0 type veth peer name v1
ip addr add 10.77.0.1/24 dev v0
ip link set v0 up
ip link set v1 up
ip route add default dev v0
exec "$@"
