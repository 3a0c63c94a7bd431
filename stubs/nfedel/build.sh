#!/bin/sh
# Builds the stand-in for nfedel.dll (see nfedel.c) as libnfedel.so into the folder given
# (default: this folder). Put it next to the assembly whose DllImport("nfedel.dll") uses it
# (e.g. nfec/bin/Debug, and the test output folder): Mono 6.8 resolves "nfedel.dll" to
# libnfedel.so in that folder. Usage: sh stubs/nfedel/build.sh OUTDIR
set -e
here=$(cd "$(dirname "$0")" && pwd)
out=${1:-$here}
mkdir -p "$out"
gcc -shared -fPIC -O2 -Wall -Wextra -std=gnu11 -o "$out/libnfedel.so" "$here/nfedel.c"
echo "$out/libnfedel.so"
