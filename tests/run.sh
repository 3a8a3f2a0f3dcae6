#!/usr/bin/env bash
# Builds the program and its tests, runs the tests under Xvfb with the stand-ins of stubs/ and a
# fresh home (settings, registry); MONO_IOMAP=all lets the settings path keep its backslashes, and ends with the line "N passed, N failed".
set -u
cd "$(dirname "$0")/.."
dotnet build tests/ShotOnDesktop.Tests/ShotOnDesktop.Tests.csproj || exit 1
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
home=$(mktemp -d)
HOME=$home MONO_IOMAP=all MONO_CONFIG=$PWD/stubs/mono.config LD_LIBRARY_PATH=$PWD/src/bin/Debug/net48 \
  xvfb-run -a -s "-screen 0 1280x1024x24" \
  mono "$runner" tests/ShotOnDesktop.Tests/bin/Debug/net48/ShotOnDesktop.Tests.dll -noshadow -xml "$home/results.xml"
passed=$(grep -o 'passed="[0-9]*"' "$home/results.xml" 2>/dev/null | head -1 | tr -dc 0-9)
failed=$(grep -o 'failed="[0-9]*"' "$home/results.xml" 2>/dev/null | head -1 | tr -dc 0-9)
echo "${passed:-0} passed, ${failed:-1} failed"
[ -n "$passed" ] && [ "$failed" = 0 ]
