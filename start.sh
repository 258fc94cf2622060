#!/usr/bin/env bash
# Builds EvteBex and starts it in the console under Mono, with the stand-ins that it needs (README):
# the SQL Server stand-in on port 1433 (data in $ERP_DATA, by default ./erp.db, kept between runs),
# a certificate for the Reinf/eSocial stand-ins ($CERTIFICADO, by default EMPRESA TESTE LTDA) and
# the Intelipost and FullPoints stand-ins on ports 8089 and 9191, which Config.ini is pointed at.
# Extra arguments go to EvteBex.exe (for instance: ./start.sh install). Ctrl+C stops it all.
set -euo pipefail
cd "$(dirname "$0")"
root=$(pwd)
service=$root/src/bin/Debug/net48
for project in src/EvteBex.csproj stubs/SqlServer/SqlServer.csproj stubs/Intelipost/Intelipost.csproj stubs/FullPoints/FullPoints.csproj; do
  dotnet build "$project" -nologo -v quiet
done
stubs/SpedClientX/make-certificate.sh "${CERTIFICADO:-EMPRESA TESTE LTDA}"

# set_config SECTION KEY VALUE: sets one value in Config.ini; the service completes the rest.
set_config() {
  python3 - "$service/Config.ini" "$@" <<'PY'
import sys, configparser
path, section, key, value = sys.argv[1:]
config = configparser.ConfigParser(interpolation=None)
config.optionxform = str
config.read(path, encoding="utf-8")
if not config.has_section(section):
    config.add_section(section)
config.set(section, key, value)
with open(path, "w", encoding="utf-8") as f:
    config.write(f)
PY
}

pids=()
trap 'kill "${pids[@]}" 2>/dev/null || true' EXIT
dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll "${ERP_DATA:-$root/erp.db}" 1433 & pids+=($!)
dotnet stubs/Intelipost/bin/Debug/net10.0/Intelipost.dll "${INTELIPOST_KEY:-CHAVE-INTELIPOST}" 8089 & pids+=($!)
set_config Intelipost Url http://127.0.0.1:8089/api/v1/
set_config Intelipost Chave "${INTELIPOST_KEY:-CHAVE-INTELIPOST}"
dotnet stubs/FullPoints/bin/Debug/net10.0/FullPoints.dll "${FULLPOINTS_TOKEN:-TOKEN-FULLPOINTS}" 9191 & pids+=($!)
set_config FullPoints UrlBase http://127.0.0.1:9191/api/ExecuteCustomAction/ExecuteAction
set_config FullPoints Token "${FULLPOINTS_TOKEN:-TOKEN-FULLPOINTS}"

cd "$service"
MONO_IOMAP=all mono EvteBex.exe "$@"
