#!/usr/bin/env bash
# Builds BCReport and its tests, then runs the tests under Mono in a virtual X display,
# with the serial-port shim that lets Mono open the analyzer stand-in's pseudo-terminal.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build tests/BCReport.Tests -nologo -v q
mkdir -p build
gcc -shared -fPIC -o build/ptyshim.so stubs/ptyshim.c -ldl
runner=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')xunit.runner.console/2.9.3/tools/net48/xunit.console.exe

# the program writes its data under My Documents, which Mono puts in HOME; the tests, theirs
# in the temporary folder
home=$(mktemp -d)
trap 'rm -rf "$home"' EXIT
set +e
HOME=$home TMPDIR=$home MONO_IOMAP=all LD_PRELOAD=$PWD/build/ptyshim.so \
    xvfb-run -a mono "$runner" tests/BCReport.Tests/bin/Debug/net48/BCReport.Tests.dll "$@" | tee "$home/results.txt"
status=${PIPESTATUS[0]}
awk '/Total: [0-9]+, Errors: / { gsub(",", ""); for (i = 1; i < NF; i++) n[$i] = $(i + 1)
    printf "tests: %d passed, %d failed\n", n["Total:"] - n["Errors:"] - n["Failed:"] - n["Skipped:"], n["Errors:"] + n["Failed:"] }' "$home/results.txt"
exit "$status"
