#!/bin/bash
# Starts the WebCAD site: builds WebCAD, copies the assemblies into site/bin, runs fastcgi-mono-server4
# behind nginx on 127.0.0.1.   Usage: run.sh [start|stop]
# Settings (environment): WEBCAD_PORT (nginx, default 8080), WEBCAD_FCGI_PORT (default 9000),
# WEBCAD_RUN (folder of the config, logs and process ids, default /tmp/webcad-run).
set -euo pipefail
HERE="$(cd "$(dirname "$0")" && pwd)"
SITE="$HERE/site"
PORT="${WEBCAD_PORT:-8080}"
FCGI_PORT="${WEBCAD_FCGI_PORT:-9000}"
RUN="${WEBCAD_RUN:-/tmp/webcad-run}"

stop() {
    for name in fastcgi nginx; do
        if [ -f "$RUN/$name.pid" ]; then
            kill "$(cat "$RUN/$name.pid")" 2>/dev/null || true
            rm -f "$RUN/$name.pid"
        fi
    done
}

start() {
    stop
    mkdir -p "$RUN"/{body,fastcgi,proxy,scgi,uwsgi} "$SITE/bin"
    chmod 777 "$RUN"/{body,fastcgi,proxy,scgi,uwsgi}
    mkdir -p "$HERE/../stubs/cadview/build"
    gcc -shared -fPIC -O2 -o "$HERE/../stubs/cadview/build/libcadview.so" "$HERE/../stubs/cadview/cadview.c" -lm
    dotnet build "$HERE/WebCAD.csproj" -c Release -o "$RUN/build" -nologo -v q
    cp "$RUN/build/WebCAD.dll" "$RUN/build/CADImport.dll" "$SITE/bin/"
    if [ -f "$RUN/build/WebCAD.dll.config" ]; then cp "$RUN/build/WebCAD.dll.config" "$SITE/bin/"; fi

    cat > "$RUN/nginx.conf" <<EOF
worker_processes 1;
pid $RUN/nginx.pid;
error_log $RUN/nginx-error.log;
events { worker_connections 64; }
http {
    access_log $RUN/nginx-access.log;
    client_body_temp_path $RUN/body;
    fastcgi_temp_path $RUN/fastcgi;
    proxy_temp_path $RUN/proxy;
    scgi_temp_path $RUN/scgi;
    uwsgi_temp_path $RUN/uwsgi;
    client_max_body_size 50m;
    server {
        listen 127.0.0.1:$PORT;
        root $SITE;
        location / {
            fastcgi_pass 127.0.0.1:$FCGI_PORT;
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
        }
    }
}
EOF
    fastcgi-mono-server4 /applications=/:"$SITE" /socket=tcp:127.0.0.1:"$FCGI_PORT" > "$RUN/fastcgi.log" 2>&1 &
    echo $! > "$RUN/fastcgi.pid"
    nginx -e "$RUN/nginx-error.log" -p "$RUN" -c "$RUN/nginx.conf"

    for _ in $(seq 60); do
        if curl -fs "http://127.0.0.1:$PORT/draw/isalive" > /dev/null; then
            echo "WebCAD: http://127.0.0.1:$PORT/Default.aspx  (stop: $0 stop)"
            return 0
        fi
        sleep 1
    done
    echo "WebCAD did not answer; see $RUN/fastcgi.log and $RUN/nginx-error.log" >&2
    stop
    return 1
}

case "${1:-start}" in
    start) start ;;
    stop) stop ;;
    *) echo "usage: $0 [start|stop]" >&2; exit 2 ;;
esac
