#!/usr/bin/env bash
# Builds the site and serves it at http://127.0.0.1:8080/ : nginx (deploy/nginx.conf) in front of
# fastcgi-mono-server4 on 127.0.0.1:9000. `./start.sh stop` stops both.
set -euo pipefail
ROOT="$(cd "$(dirname "$0")" && pwd)"
SITE="$ROOT/012_DominoWeb/src/Domino.Web"
RUN="${DOMINO_RUN_DIR:-/tmp/domino-site}"

stop() {
    [ -f "$RUN/nginx.pid" ] && kill "$(cat "$RUN/nginx.pid")" 2>/dev/null || true
    [ -f "$RUN/fastcgi.pid" ] && kill "$(cat "$RUN/fastcgi.pid")" 2>/dev/null || true
    rm -f "$RUN/nginx.pid" "$RUN/fastcgi.pid"
}
if [ "${1:-}" = "stop" ]; then stop; exit 0; fi
stop

# build the site (into its bin/) and the programs it runs
dotnet build "$SITE/Domino.Web.csproj" -nologo -v:q
for p in PdfCreator DaldevelConnectedService TestConnectedService; do
    dotnet build "$ROOT/stubs/$p/$p.csproj" -nologo -v:q
done
mkdir -p "$SITE/Files/PdfCreator" "$SITE/Files/ConnectedService/Daldevel" "$SITE/Files/ConnectedService/Test"
cp "$ROOT/stubs/PdfCreator/bin/Debug/"*.exe* "$SITE/Files/PdfCreator/"
cp "$ROOT/stubs/DaldevelConnectedService/bin/Debug/"*.{exe,config,dll} "$SITE/Files/ConnectedService/Daldevel/"
cp "$ROOT/stubs/TestConnectedService/bin/Debug/"*.{exe,config,dll} "$SITE/Files/ConnectedService/Test/"

# the folders the site writes to
for d in Excel Pdf/SavedFiles Html Temp Image Backup ChangeLog Help ModuleResult/DynamicTable Uploads AdLg \
         AdministrativeMails ExternalModules SqlQueryResult/Balancesheet Xbrl; do mkdir -p "$SITE/Files/$d"; done
mkdir -p "$SITE/App_Data/Temp" "$SITE/App_Data/Files" "$SITE/App_Data/TableSchemas" "$RUN"
ln -sfn "$SITE" "$RUN/site"

cd "$RUN"
nohup fastcgi-mono-server4 /applications=/:"$RUN/site" /socket=tcp:127.0.0.1:9000 \
    /logfile="$RUN/fastcgi.log" /loglevels=Standard > "$RUN/fastcgi.out" 2>&1 &
echo $! > "$RUN/fastcgi.pid"
nginx -p "$RUN/" -c "$ROOT/deploy/nginx.conf"
echo "Domino: http://127.0.0.1:8080/ (logs in $RUN)"
