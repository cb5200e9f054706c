#!/usr/bin/env bash
# Builds the native stand-ins (stubs/) and every project of Backend.sln, then runs all the tests.
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
for makefile in stubs/*/Makefile; do
  [ -e "$makefile" ] && make -C "$(dirname "$makefile")"
done
# One test project at a time: several of them open the same loopback ports and log folders.
dotnet test Backend.sln -m:1 "$@"
