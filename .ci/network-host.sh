#!/usr/bin/env bash
# The network host of runs and tests here: Debian's own NetworkManager and ModemManager
# on a system D-Bus, the services the kiosk's network device manager (part 020) talks to.
# NetworkManager runs in a network namespace of its own ("kiosknet") so that it never touches this
# machine's interfaces; there it manages two ifb links (NetworkManager's "generic" devices), each
# with a profile of a static address and a default route. /sys is read-only for it, so it does not
# wait for udev. ModemManager runs with its Test interface and in debug mode (its Modem.Command
# answers only then), from the run folder: a test's modem (stubs/Modem) is a socket there that
# Test.SetProfile hands to it, and NetworkManager then shows that modem as a device. Starts only
# what is not running yet; needs root and the packages dbus, network-manager and modemmanager.
# Logs: /run/kiosk-network/*.log.
set -euo pipefail
run=/run/kiosk-network
ns=kiosknet
mkdir -p "$run/connections" /run/dbus

# a pid file left by a bus that no longer runs would stop dbus-daemon from starting
if ! { [ -S /run/dbus/system_bus_socket ] && busctl --system list >/dev/null 2>&1; }; then
  rm -f /run/dbus/pid
  dbus-daemon --system --fork
fi

ip netns list | grep -qw "$ns" || ip netns add "$ns"
ip -n "$ns" link set lo up
for i in 0 1; do
  ip -n "$ns" link show "kifb$i" >/dev/null 2>&1 || ip -n "$ns" link add "kifb$i" type ifb
  cat > "$run/connections/kiosk-lan$i.nmconnection" <<PROFILE
[connection]
id=kiosk-lan$i
type=generic
interface-name=kifb$i
autoconnect=true

[ipv4]
method=manual
address1=10.77.$i.1/24,10.77.$i.254
route-metric=$(( (i + 1) * 100 ))

[ipv6]
method=disabled
PROFILE
  chmod 600 "$run/connections/kiosk-lan$i.nmconnection"
done

cat > "$run/NetworkManager.conf" <<CONF
[main]
plugins=keyfile
dns=none
rc-manager=unmanaged
hostname-mode=none
no-auto-default=*

[keyfile]
path=$run/connections

[connectivity]
enabled=false
CONF

# A ModemManager without the Test interface is restarted, and NetworkManager with it (it would have
# the bus start one without these options); ModemManager starts first for the same reason.
if busctl --system status org.freedesktop.ModemManager1 >/dev/null 2>&1 && [[ $(busctl --system introspect \
    org.freedesktop.ModemManager1 /org/freedesktop/ModemManager1) != *org.freedesktop.ModemManager1.Test* ]]; then
  for name in org.freedesktop.NetworkManager org.freedesktop.ModemManager1; do
    pid=$(busctl --system status "$name" 2>/dev/null | sed -n 's/^PID=//p' || true)
    [ -z "$pid" ] || kill "$pid"
    for _ in $(seq 40); do busctl --system status "$name" >/dev/null 2>&1 || break; sleep 0.25; done
  done
fi
if ! busctl --system status org.freedesktop.ModemManager1 >/dev/null 2>&1; then
  (cd "$run" && exec ip netns exec "$ns" ModemManager --debug --test-enable) > "$run/ModemManager.log" 2>&1 &
  for _ in $(seq 40); do busctl --system status org.freedesktop.ModemManager1 >/dev/null 2>&1 && break; sleep 0.25; done
fi
if ! busctl --system status org.freedesktop.NetworkManager >/dev/null 2>&1; then
  ip netns exec "$ns" sh -c "mount -o remount,ro /sys && exec NetworkManager --no-daemon --config=$run/NetworkManager.conf --state-file=$run/NetworkManager.state" \
    > "$run/NetworkManager.log" 2>&1 &
fi

for _ in $(seq 40); do busctl --system status org.freedesktop.NetworkManager >/dev/null 2>&1 && break; sleep 0.25; done
for i in 0 1; do nmcli device set "kifb$i" managed yes; done
for _ in $(seq 40); do [ "$(nmcli -t -f STATE general)" = connected ] && break; sleep 0.25; done
# NetworkManager's first activation of a link it was just given to manage may leave the link down,
# without its default route, while it reports the profile connected: that one is activated again.
for i in 0 1; do ip -n "$ns" link show "kifb$i" | grep -q '[<,]UP[,>]' || nmcli connection up "kiosk-lan$i" >/dev/null; done
nmcli -t -f STATE,CONNECTIVITY general
