#!/bin/bash
# Starts, on 127.0.0.1, what the application needs and leaves it running (run as root):
#   PostgreSQL 15 with the database "efr" made from db/ and the data folders given,
#   the SQL Server stand-in (stubs/SqlServer) on port 14330,
#   the imaging service stand-in (stubs/VistaImaging) on port 14331, serving the studies in
#     <first data folder>/imaging/studies.csv,
#   xsp4 serving the web root src/ on port 8080.
# It makes the imaging client certificate with openssl. Logs and pids go to build/run/;
# stop everything with: kill $(cat build/run/*.pid)
# The database name, the ports and the run folder can be changed with EFR_DB, SQL_PORT,
# IMAGING_PORT, WEB_PORT and RUN_DIR (the settings in Web.config and App.config name the defaults).
# usage: ./start.sh DATA_DIR [DATA_DIR ...]     e.g. ./start.sh example/data
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
db=${EFR_DB:-efr} sql_port=${SQL_PORT:-14330} imaging_port=${IMAGING_PORT:-14331} web_port=${WEB_PORT:-8080}
run=${RUN_DIR:-build/run}
mkdir -p "$run"
for pid in "$run"/*.pid; do [ -f "$pid" ] && kill "$(cat "$pid")" 2> /dev/null || true; rm -f "$pid"; done

dotnet build src/EFR_Lib.csproj -v q -nologo > "$run/build.log"
dotnet build stubs/SqlServer/SqlServer.csproj -o build/SqlServer -v q -nologo >> "$run/build.log"
dotnet build stubs/VistaImaging/VistaImaging.csproj -o build/VistaImaging -v q -nologo >> "$run/build.log"

pg_ctlcluster 15 main start 2> /dev/null || true
until pg_isready -q -h 127.0.0.1; do sleep 1; done
db/setup.sh "$db" "$@"

if [ ! -f "$run/client.cer" ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -keyout "$run/client.key" -out "$run/client.pem" \
    -subj "/CN=efr-imaging-client" -days 3650 2> /dev/null
  openssl x509 -in "$run/client.pem" -outform der -out "$run/client.cer"
fi

launch() { # name, ready text, command...
  local name=$1 ready=$2; shift 2
  nohup "$@" > "$run/$name.log" 2>&1 &
  echo $! > "$run/$name.pid"
  for _ in $(seq 60); do grep -q "$ready" "$run/$name.log" && return 0; sleep 1; done
  echo "$name did not start:"; cat "$run/$name.log"; return 1
}
launch sqlserver "listening" dotnet build/SqlServer/SqlServer.dll "$sql_port" "Host=127.0.0.1;Username=efr;Password=efr;Database=$db"
launch imaging "listening" dotnet build/VistaImaging/VistaImaging.dll "$imaging_port" "$1/imaging/studies.csv"
# Debian's xsp4 4.2 names Mono.Security TLS classes that Mono 6.8 dropped and does not load: run a
# copy of it pointed at the stand-ins in stubs/Xsp4 (HTTP only); MONO_PATH lets the web app domain
# find the copy, --applications maps / to src/ (else xsp4 maps it to the working folder).
dotnet build stubs/Xsp4/Xsp4.csproj -o "$run/xsp4" -v q -nologo >> "$run/build.log"
mono "$run/xsp4/Xsp4Tls.exe" /usr/lib/mono/4.5/xsp4.exe "$run/xsp4/xsp4.exe"
launch xsp4 "Listening on" env MONO_PATH="$run/xsp4" mono "$run/xsp4/xsp4.exe" --root src --applications /:src \
  --address 127.0.0.1 --port "$web_port" --nonstop
echo "started: SQL Server stand-in 127.0.0.1:$sql_port, imaging stand-in http://127.0.0.1:$imaging_port/, web http://127.0.0.1:$web_port/"
