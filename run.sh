#!/usr/bin/env bash
# Serves the cloud stand-in (stubs/cloud) on 127.0.0.1:8765, then builds and starts
# the example host (bash run.sh [NAME=value ...]) or the tests under Xvfb (bash run.sh test).
set -eu
root=$(cd "$(dirname "$0")" && pwd)
python3 -m http.server 8765 --bind 127.0.0.1 --directory "$root/stubs/cloud" >/dev/null 2>&1 &
trap 'kill $! 2>/dev/null' EXIT
for i in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/8765) 2>/dev/null && break; sleep 0.1; done
if [ "${1:-}" = test ]; then
  dotnet build "$root/tests" -nologo -v q
  runner=${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe
  xvfb-run -a mono "$runner" "$root/tests/bin/Debug/net48/Tests.dll" -noshadow
else
  dotnet build "$root/example" -nologo -v q
  mono "$root/example/bin/Debug/net48/Example.exe" "$@"
fi
