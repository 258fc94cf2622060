#!/usr/bin/env bash
# Builds EvteBex and starts it in the console under Mono, with the stand-ins that it needs:
# the SQL Server stand-in on port 1433 (data in $ERP_DATA, by default ./erp.db, kept between runs)
# and a certificate for the Reinf/eSocial stand-ins ($CERTIFICADO, by default EMPRESA TESTE LTDA).
# Extra arguments go to EvteBex.exe (for instance: ./start.sh install). Ctrl+C stops it all.
set -euo pipefail
cd "$(dirname "$0")"
root=$(pwd)
for project in src/EvteBex.csproj stubs/SqlServer/SqlServer.csproj; do
  dotnet build "$project" -nologo -v quiet
done
stubs/SpedClientX/make-certificate.sh "${CERTIFICADO:-EMPRESA TESTE LTDA}"

pids=()
trap 'kill "${pids[@]}" 2>/dev/null || true' EXIT
dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll "${ERP_DATA:-$root/erp.db}" 1433 & pids+=($!)

cd src/bin/Debug/net48
MONO_IOMAP=all mono EvteBex.exe "$@"
