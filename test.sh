#!/usr/bin/env bash
# Builds every part and runs all tests under Mono, each run with its own ApplicationData folder.
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
export XDG_CONFIG_HOME="$(mktemp -d)"
dotnet build ECG.sln
# The module stand-in's pseudo-terminal has no modem lines; see tests/ptymodem.c.
gcc -shared -fPIC -O2 -o tests/bin/libptymodem.so tests/ptymodem.c -ldl
log="$(mktemp)"
status=0
LD_PRELOAD="$PWD/tests/bin/libptymodem.so" dotnet test tests/Tests.csproj --no-build 2>&1 | tee "$log" || status=$?
sed -n 's/.*Failed: *\([0-9]*\), Passed: *\([0-9]*\).*/\2 passed, \1 failed/p' "$log" | tail -n 1
exit $status
