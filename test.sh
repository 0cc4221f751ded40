#!/usr/bin/env bash
# Builds the whole solution and runs every test under Mono, on a virtual display (Xvfb).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build BrameRo.sln -c Debug -nologo -v q
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
runner="$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
export MONO_IOMAP=all FONTCONFIG_FILE="$PWD/fonts.conf" MONO_WINFORMS_XIM_STYLE=disabled
xvfb-run -a -s "-screen 0 1024x768x24" mono "$runner" tests/BrameRo.Tests/bin/Debug/net48/BrameRo.Tests.dll "$@"
