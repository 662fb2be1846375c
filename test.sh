#!/usr/bin/env bash
# Builds the solution and runs the tests under Mono and Xvfb; installs what is missing first.
set -eu
cd "$(dirname "$0")"
missing=""
for p in mono-devel xvfb xauth vsftpd mariadb-server libmariadb3 socat gcc libc6-dev libssl-dev; do
  dpkg -s "$p" >/dev/null 2>&1 || missing="$missing $p"
done
if [ -n "$missing" ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing >/dev/null
fi
dotnet build FlexGUI.sln -nologo -v q
runner="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
export MONO_IOMAP=all
# a home of its own, so that Mono's file dialogs start from no folder remembered by an earlier run
home="$(mktemp -d)"
export HOME="$home"
# the modem-line stand-in, so that Mono opens socat's pseudo-terminals as serial ports
export LD_PRELOAD="$PWD/bin/libptymodem.so"
set +e
rc=0
: > /tmp/flexgui-tests.log
# One process a test class, so that no class's threads, servers or windows reach the next.
# -verbose names each test as it starts. A class that has not ended after 300 s gets mono's thread
# dump (SIGQUIT), is killed and runs once more; a second hang fails the run.
for class in $(grep -ho "^  public class [A-Za-z0-9]*Tests\b" tests/FlexGUI.Tests/*.cs | awk '{ print $3 }'); do
  for try in 1 2; do
    xvfb-run -a timeout -s QUIT -k 30 300 mono "$runner" bin/FlexGUI.Tests.dll -parallel none -noshadow -verbose -class "FlexGUI.Tests.$class" | tee -a /tmp/flexgui-tests.log
    r=${PIPESTATUS[0]}
    [ "$r" -lt 124 ] && break
    echo "$class: no end after 300 s (exit $r)"
  done
  [ "$r" -ne 0 ] && rc=1 && echo "$class: exit $r"
done
rm -rf "$home"
awk '/Total: [0-9]+/ { gsub(",", ""); for (i = 1; i <= NF; i++) { if ($i == "Total:") t += $(i+1); if ($i == "Failed:") f += $(i+1); if ($i == "Errors:") e += $(i+1) } }
     END { printf "%d passed, %d failed\n", t - f - e, f + e }' /tmp/flexgui-tests.log
exit $rc
