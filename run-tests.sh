#!/usr/bin/env bash
# Builds the library and its tests, then runs every test inside a network namespace that has only
# the loopback interface, so that no test traffic (UDP broadcast, multicast, TCP, FTP) leaves the
# machine. Needs root (ip netns), socat and Debian's python3-pyftpdlib.
set -euo pipefail
cd "$(dirname "$0")"
NS=privifen-test

dotnet build tests/Privifen.V7000.Tests.csproj -c Release

if ! ip netns list | grep -qw "$NS"; then
    ip netns add "$NS"
fi
ip netns exec "$NS" ip link set lo up
# Multicast and limited broadcast go out on lo inside the namespace.
ip netns exec "$NS" ip route replace 224.0.0.0/4 dev lo
ip netns exec "$NS" ip route replace 255.255.255.255/32 dev lo

ip netns exec "$NS" dotnet test tests/Privifen.V7000.Tests.csproj -c Release --no-build "$@"
