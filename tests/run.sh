#!/usr/bin/env bash
# Builds everything and runs all tests: the net48 assemblies under Mono, the windows under Xvfb.
set -uo pipefail
cd "$(dirname "$0")/.."
export MONO_IOMAP=all
dotnet build fiscal.sln || exit 1
bash stubs/certificados.sh > /dev/null || exit 1
sh stubs/impressora.sh > /dev/null || exit 1
for saida in tests/bin/Debug example/bin/Debug; do sh stubs/nfedel/build.sh "$saida" && sh stubs/SAT/build.sh "$saida" || exit 1; done
log=$(mktemp)
# A run that hangs (a window no test closes) is stopped after 30 minutes.
timeout 1800 xvfb-run -a dotnet test tests/testes.csproj --no-build 2>&1 | tee "$log"
status=${PIPESTATUS[0]}
sed -nE 's/.*Failed: +([0-9]+), Passed: +([0-9]+), Skipped: +([0-9]+).*/tests: \2 passed, \1 failed, \3 skipped/p' "$log"
rm -f "$log"
# On a failure, what the client certificate's lookup saw: the store, its private keys, the user.
[ "$status" = 0 ] || { echo "user $(id -u) HOME=$HOME XDG_CONFIG_HOME=${XDG_CONFIG_HOME:-}; client $(cat stubs/certificados/out/serial.txt)"
  certmgr -list -c -v My | grep -E "Serial|Private"; ls -la "${XDG_CONFIG_HOME:-$HOME/.config}/.mono/keypairs"; }
exit $status
