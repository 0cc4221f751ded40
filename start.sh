#!/usr/bin/env bash
# Starts the program against the stand-in servers of stubs/: builds what changed, starts the
# stand-ins in the background with the program's config.xml (stubs/config.xml when there is none),
# runs the program under Mono (under Xvfb when there is no display) and stops the stand-ins after.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build BrameRo.sln -c Debug -nologo -v q
bin=BrameRo/bin/Debug/net48
[ -f "$bin/config.xml" ] || cp stubs/config.xml "$bin/config.xml"
log=stubs/StandIns/bin/stand-ins.log
mono stubs/StandIns/bin/Debug/net48/StandIns.exe "$bin/config.xml" > "$log" 2>&1 &
stand_ins=$!
trap 'kill $stand_ins 2>/dev/null || true' EXIT
for i in $(seq 100); do
    grep -q ready "$log" && break
    kill -0 $stand_ins 2>/dev/null || { cat "$log"; exit 1; }
    sleep 0.1
done
export MONO_IOMAP=all FONTCONFIG_FILE="$PWD/fonts.conf" MONO_WINFORMS_XIM_STYLE=disabled
cd "$bin"
if [ -n "${DISPLAY:-}" ]; then
    mono BrameRo.exe
else
    xvfb-run -a -s "-screen 0 1024x768x24" mono BrameRo.exe
fi
