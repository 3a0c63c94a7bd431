#!/bin/sh
# Builds the stand-in for SAT.dll (see sat.c) as libSAT.so into the folder given (default: this
# folder). Put it next to the assembly whose DllImport("SAT.dll") uses it (rendarix.dll: the
# test and example output folders): Mono 6.8 resolves "SAT.dll" to libSAT.so in that folder.
# Usage: sh stubs/SAT/build.sh OUTDIR
set -e
here=$(cd "$(dirname "$0")" && pwd)
out=${1:-$here}
mkdir -p "$out"
gcc -shared -fPIC -O2 -Wall -Wextra -std=gnu11 -o "$out/libSAT.so" "$here/sat.c"
echo "$out/libSAT.so"
