#!/bin/bash
# The popup pages' web site (001_ActiveDirectoryManagerPopups, built with `dotnet build`) served by
# Debian's nginx-light in front of mono-fastcgi-server4 on 127.0.0.1 (Debian 12's xsp4 does not
# start). nginx refuses the site's bin/, obj/, src/ and App_Data (the log) and hands every other
# request to ASP.NET, which refuses web.config and the project files. State (nginx.conf, pids, logs)
# lives in .run/web.
# usage: scripts/web.sh start|stop
# settings: WEB_PORT (8080), WEB_FCGI_PORT (9000), WEB_SITE (the site folder), WEB_RUN (.run/web)
set -euo pipefail
ROOT=$(cd "$(dirname "$0")/.." && pwd)
SITE=${WEB_SITE:-$ROOT/001_ActiveDirectoryManagerPopups}
RUN=${WEB_RUN:-$ROOT/.run/web}
PORT=${WEB_PORT:-8080}; FCGI_PORT=${WEB_FCGI_PORT:-9000}

install_packages() {
  local p missing=""
  for p in nginx-light mono-fastcgi-server4; do
    dpkg-query -W -f='${Status}' "$p" 2>/dev/null | grep -q "install ok installed" || missing="$missing $p"
  done
  [ -z "$missing" ] && return 0
  echo "[web] installing:$missing" >&2
  # policy-rc.d exit 101 keeps the package scripts from starting Debian's own nginx.
  local made=0
  [ -e /usr/sbin/policy-rc.d ] || { printf '#!/bin/sh\nexit 101\n' >/usr/sbin/policy-rc.d; chmod 755 /usr/sbin/policy-rc.d; made=1; }
  export DEBIAN_FRONTEND=noninteractive
  apt-get install -y --no-install-recommends $missing >/dev/null 2>&1 \
    || { apt-get update >/dev/null 2>&1 && apt-get install -y --no-install-recommends $missing >/dev/null; }
  [ $made = 1 ] && rm -f /usr/sbin/policy-rc.d
  return 0
}

case "${1:-}" in
start)
  if [ -s "$RUN/nginx.pid" ] && kill -0 "$(cat "$RUN/nginx.pid")" 2>/dev/null; then echo "web already running"; exit 0; fi
  install_packages
  mkdir -p "$RUN/tmp" "$RUN/logs"
  cat > "$RUN/nginx.conf" <<CONF
worker_processes 1;
pid $RUN/nginx.master.pid;
error_log $RUN/logs/error.log;
events { worker_connections 64; }
http {
  access_log $RUN/logs/access.log;
  client_body_temp_path $RUN/tmp/body; fastcgi_temp_path $RUN/tmp/fastcgi;
  proxy_temp_path $RUN/tmp/proxy; uwsgi_temp_path $RUN/tmp/uwsgi; scgi_temp_path $RUN/tmp/scgi;
  server {
    listen 127.0.0.1:$PORT;
    root $SITE;
    location ~ ^/(bin|obj|src|App_Data)/ { deny all; }
    location / {
      fastcgi_pass 127.0.0.1:$FCGI_PORT;
      include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_param PATH_INFO "";
    }
  }
}
CONF
  MONO_IOMAP=all fastcgi-mono-server4 --applications=/:"$SITE" --socket=tcp:127.0.0.1:$FCGI_PORT \
      > "$RUN/logs/fastcgi.log" 2>&1 &
  echo $! > "$RUN/fastcgi.pid"
  nginx -p "$RUN" -c "$RUN/nginx.conf" -g 'daemon off;' > "$RUN/logs/nginx.out" 2>&1 &
  echo $! > "$RUN/nginx.pid"
  for i in $(seq 1 100); do (echo > /dev/tcp/127.0.0.1/"$PORT") 2>/dev/null && break; sleep 0.1; done
  sleep 0.5
  kill -0 "$(cat "$RUN/nginx.pid")" 2>/dev/null && kill -0 "$(cat "$RUN/fastcgi.pid")" 2>/dev/null \
    || { echo "web did not start, see $RUN/logs" >&2; "$0" stop >/dev/null; exit 1; }
  echo "web on http://127.0.0.1:$PORT/ (sign in at /Login.aspx)" ;;
stop)
  [ -s "$RUN/nginx.pid" ] && kill -QUIT "$(cat "$RUN/nginx.pid")" 2>/dev/null || true
  [ -s "$RUN/fastcgi.pid" ] && kill "$(cat "$RUN/fastcgi.pid")" 2>/dev/null || true
  rm -f "$RUN/nginx.pid" "$RUN/fastcgi.pid"; echo "web stopped" ;;
*) echo "usage: $0 start|stop"; exit 2 ;;
esac
