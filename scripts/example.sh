#!/usr/bin/env bash
# Builds the library and serves example/ on 127.0.0.1: nginx (port 8480) in front of
# fastcgi-mono-server4 (port 9480), with the SQL Server stand-in (stubs/SqlServer, port 14330)
# seeded from example/sample.sql. "scripts/example.sh stop" stops what it started.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
run=$root/.run

stop() {
	for name in nginx fastcgi sqlserver; do
		if [ -f "$run/$name.pid" ]; then
			pid=$(cat "$run/$name.pid")
			kill "$pid" 2>/dev/null || true
			for i in $(seq 50); do kill -0 "$pid" 2>/dev/null || break; sleep 0.2; done
			rm -f "$run/$name.pid"
		fi
	done
}

stop
[ "${1:-}" = stop ] && exit 0
mkdir -p "$run" "$root/example/bin"
dotnet build "$root/src/CaltaDor.Web.UI.csproj" -c Release -nologo -v q
cp "$root/src/bin/Release/net48/CaltaDor.Web.UI.dll" "$root/example/bin/"
dotnet build "$root/stubs/SqlServer/SqlServer.csproj" -c Release -nologo -v q
dotnet "$root/stubs/SqlServer/bin/Release/net10.0/SqlServer.dll" 14330 "$root/example/sample.sql" >"$run/sqlserver.log" 2>&1 &
echo $! >"$run/sqlserver.pid"
fastcgi-mono-server4 /applications=/:"$root/example" /socket=tcp:127.0.0.1:9480 >"$run/fastcgi.log" 2>&1 &
echo $! >"$run/fastcgi.pid"
nginx -p "$root/" -c example/nginx.conf -e "$run/nginx-error.log"
for i in $(seq 60); do
	curl -sf -o /dev/null http://127.0.0.1:8480/ && break
	sleep 2
done
curl -sf -o /dev/null http://127.0.0.1:8480/ || { echo "The example did not start: see $run/*.log" >&2; exit 1; }
echo "Example: http://127.0.0.1:8480/"
