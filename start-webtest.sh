#!/usr/bin/env bash
# Builds the solution, then serves the SimpleRest.WebTest site: fastcgi-mono-server4 runs the site and
# nginx answers HTTP in front of it, both on 127.0.0.1. PORT (default 8080) is the HTTP port.
# Ctrl+C (or SIGTERM) stops both.
set -euo pipefail
cd "$(dirname "$0")"
port="${PORT:-8080}"
site="$(pwd)/SimpleRest.WebTest"

dotnet build SimpleRest.WebTest/SimpleRest.WebTest.csproj -nologo -v q

run="$(mktemp -d /tmp/simplerest-webtest.XXXXXX)"
socket="$run/fastcgi.sock"
cat > "$run/nginx.conf" <<CONF
user $(id -un);
worker_processes 1;
daemon off;
pid $run/nginx.pid;
error_log $run/nginx-error.log;
events { worker_connections 64; }
http {
  access_log off;
  client_body_temp_path $run/client_body;
  fastcgi_temp_path $run/fastcgi_temp;
  proxy_temp_path $run/proxy_temp;
  uwsgi_temp_path $run/uwsgi_temp;
  scgi_temp_path $run/scgi_temp;
  server {
    listen 127.0.0.1:$port;
    root $site;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_param PATH_INFO "";
      fastcgi_param HTTP_HOST \$host:\$server_port;
      fastcgi_pass unix:$socket;
    }
  }
}
CONF

pids=()
stop() {
  trap - INT TERM EXIT
  kill "${pids[@]}" 2>/dev/null || true
  wait 2>/dev/null || true
  rm -rf "$run"
}
trap stop INT TERM EXIT

export MONO_IOMAP=all
fastcgi-mono-server4 /applications=/:"$site" /socket=unix /filename="$socket" /logfile="$run/fastcgi.log" > "$run/fastcgi.out" 2>&1 &
pids+=($!)
nginx -c "$run/nginx.conf" &
pids+=($!)

echo "SimpleRest.WebTest serves http://127.0.0.1:$port/ (Ctrl+C stops it)"
wait -n "${pids[@]}"
