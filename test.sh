#!/usr/bin/env bash
# Installs what is missing (Debian's packages), builds, and runs the tests with xunit's console
# runner under Mono and Xvfb, in a network namespace of their own (netns.sh). Ends with a line
# "N passed, N failed".
set -e
cd "$(dirname "$0")"
need=""
for p in mono-devel libmono-system-windows-forms4.0-cil xvfb xauth iproute2; do
  dpkg -s $p >/dev/null 2>&1 || need="$need $p"
done
command -v python3 >/dev/null || need="$need python3"
if [ -n "$need" ]; then
  apt-get update -q
  DEBIAN_FRONTEND=noninteractive apt-get install -y -q $need
fi
dotnet build tests/AccessControl.Tests/AccessControl.Tests.csproj -v q -nologo
runner=$(ls "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
log=$(mktemp)
set +e
(cd tests/AccessControl.Tests/bin/Debug/net48 && HOME=$(mktemp -d) bash ../../../../../netns.sh \
  xvfb-run -a mono "$runner" AccessControl.Tests.dll) 2>&1 | tee "$log"
rc=${PIPESTATUS[0]}
sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/\1 \2 \3 \4/p' "$log" |
  awk '{ print $1 - $2 - $3 - $4 " passed, " $2 + $3 " failed" }'
exit $rc
