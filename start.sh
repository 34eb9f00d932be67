#!/usr/bin/env bash
# Starts AccessControl in its own network namespace (netns.sh) beside two stand-in transmitters
# (stubs/device.py): 127.0.0.2 "TX-1", the access server, and 127.0.0.3 "TX-2". Their tables stay
# in state/, so a restarted program reads back what it wrote. Under Xvfb when DISPLAY is unset.
set -e
cd "$(dirname "$0")"
if [ "$1" != --inside ]; then
  dotnet build src/AccessControl.csproj -v q -nologo
  exec bash netns.sh bash "$0" --inside
fi
python3 stubs/device.py 127.0.0.2 TX-1 10.77.0.1 state/TX-1 y &
python3 stubs/device.py 127.0.0.3 TX-2 10.77.0.1 state/TX-2 n &
trap 'trap - EXIT INT TERM; kill 0' EXIT INT TERM
cd src/bin/Debug/net48
if [ -n "$DISPLAY" ]; then mono AccessControl.exe & else xvfb-run -a mono AccessControl.exe & fi
wait $!
