#!/usr/bin/env bash
# Builds EvteBex and starts it in the console under Mono, with the stand-ins that it needs.
# Extra arguments go to EvteBex.exe (for instance: ./start.sh install). Ctrl+C stops it.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build src/EvteBex.csproj -nologo -v quiet
cd src/bin/Debug/net48
exec env MONO_IOMAP=all mono EvteBex.exe "$@"
