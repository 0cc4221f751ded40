#!/usr/bin/env bash
# Builds the whole solution and runs every test under Mono, on a virtual display (Xvfb).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build BrameRo.sln -c Debug -nologo -v q
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
runner="$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
export MONO_IOMAP=all FONTCONFIG_FILE="$PWD/fonts.conf" MONO_WINFORMS_XIM_STYLE=disabled
run() {
    timeout 900 xvfb-run -a -s "-screen 0 1024x768x24" mono "$runner" tests/BrameRo.Tests/bin/Debug/net48/BrameRo.Tests.dll "$@"
}
if [ $# -gt 0 ]; then
    run "$@"
    exit
fi
# Each test class in a process of its own: a user starts the program afresh, while the runs of one
# test process share what an ended run leaves behind (its threads, windows and timers).
status=0
for file in tests/BrameRo.Tests/*Tests.cs; do
    run -class "BrameRo.Tests.$(basename "$file" .cs)" || status=1
done
exit $status
