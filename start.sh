#!/usr/bin/env bash
# Builds the application and the SQL Server stand-in, then serves http://127.0.0.1:8080/Login.aspx:
# the stand-in on 127.0.0.1:1433, fastcgi-mono-server4 on 127.0.0.1:9000 and nginx on 127.0.0.1:8080.
# Stops all it started on exit or Ctrl-C. Given a command, runs it once all is up and exits with its status.
set -euo pipefail
raiz="$(cd "$(dirname "$0")" && pwd)"
run="$raiz/.run"
mkdir -p "$run/tmp"
dotnet build "$raiz/src/FormularioRegistro1.csproj" -nologo -v q
dotnet build "$raiz/stubs/SqlServer/SqlServer.csproj" -nologo -v q

pids=()
parar() { kill "${pids[@]}" 2>/dev/null || true; wait 2>/dev/null || true; }
trap parar EXIT
trap 'exit 130' INT TERM
esperar() { for _ in $(seq 120); do (echo > "/dev/tcp/127.0.0.1/$1") 2>/dev/null && return; sleep 0.5; done; echo "nothing on port $1" >&2; exit 1; }

dotnet "$raiz/stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll" 1433 "$raiz/src/App_Data/Practicas.sql" > "$run/sqlserver.log" 2>&1 &
pids+=($!)
esperar 1433
fastcgi-mono-server4 /applications=/:"$raiz/src" /socket=tcp:127.0.0.1:9000 > "$run/fastcgi.log" 2>&1 &
pids+=($!)
cat > "$run/nginx.conf" <<EOF
daemon off;
pid $run/nginx.pid;
error_log $run/nginx-error.log;
events {}
http {
    access_log off;
    client_body_temp_path $run/tmp;
    fastcgi_temp_path $run/tmp;
    server {
        listen 127.0.0.1:8080;
        root $raiz/src;
        client_max_body_size 4m;
        location / {
            fastcgi_pass 127.0.0.1:9000;
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
        }
    }
}
EOF
nginx -p "$run" -c "$run/nginx.conf" &
pids+=($!)
esperar 9000
esperar 8080
echo "Serving http://127.0.0.1:8080/Login.aspx"
if [ $# -gt 0 ]; then
    "$@"
    exit
fi
wait
