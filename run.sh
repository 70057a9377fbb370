#!/usr/bin/env bash
# Builds BCReport and starts it beside the analyzer stand-in (stubs/analyzer.py), which
# takes this script's arguments, e.g. ./run.sh --model BC-7000 --no-rtc
# Uses the current DISPLAY, or a virtual one (xvfb-run) when there is none.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build src -nologo -v q
mkdir -p build
gcc -shared -fPIC -o build/ptyshim.so stubs/ptyshim.c -ldl

python3 stubs/analyzer.py "$@" > build/analyzer.log &
analyzer=$!
trap 'kill $analyzer' EXIT
until grep -q ready build/analyzer.log; do sleep 0.1; done

export MONO_IOMAP=all LD_PRELOAD=$PWD/build/ptyshim.so
if [ -n "${DISPLAY:-}" ]; then
    mono src/bin/Debug/net48/BCReport.exe
else
    xvfb-run -a mono src/bin/Debug/net48/BCReport.exe
fi
