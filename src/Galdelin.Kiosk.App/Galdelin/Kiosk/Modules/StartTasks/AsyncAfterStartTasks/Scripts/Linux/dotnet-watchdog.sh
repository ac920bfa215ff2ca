#!/bin/bash
# Installed by the kiosk (ScriptInstallerTask) as /usr/local/bin/dotnet-watchdog.sh and run by
# dotnet-watchdog.service each time dotnet-watchdog.timer fires: starts the kiosk's watchdog when
# it is not running. The watchdog keeps its pid in /opt/galdelin.watchdog/Config/watchdog.pid and
# is started by the start script of its installed version, /opt/galdelin.watchdog/app/start.sh.
PID_FILE=/opt/galdelin.watchdog/Config/watchdog.pid
START_SCRIPT=/opt/galdelin.watchdog/app/start.sh

if [ -f "$PID_FILE" ] && kill -0 "$(cat "$PID_FILE")" 2>/dev/null; then
    exit 0
fi
if [ ! -f "$START_SCRIPT" ]; then
    echo "dotnet-watchdog: $START_SCRIPT not found" >&2
    exit 1
fi
echo "dotnet-watchdog: starting the watchdog"
setsid bash "$START_SCRIPT" </dev/null >/dev/null 2>&1 &
