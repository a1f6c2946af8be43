#!/bin/bash
# The mail sink: Debian python3's smtpd debugging server on 127.0.0.1, printing every mail it
# receives (headers and body) to .run/smtp/mail.log.
# usage: scripts/smtp.sh start|stop      setting: SMTP_PORT (2525)
set -euo pipefail
ROOT=$(cd "$(dirname "$0")/.." && pwd)
RUN=$ROOT/.run/smtp; PID=$RUN/smtp.pid
SMTP_PORT=${SMTP_PORT:-2525}
mkdir -p "$RUN"
case "${1:-}" in
start)
  if [ -s "$PID" ] && kill -0 "$(cat "$PID")" 2>/dev/null; then echo "smtp already running"; exit 0; fi
  /usr/bin/python3 -W ignore -u -m smtpd -n -c DebuggingServer 127.0.0.1:"$SMTP_PORT" >>"$RUN/mail.log" 2>&1 &
  echo $! > "$PID"
  for i in $(seq 1 50); do (echo > /dev/tcp/127.0.0.1/"$SMTP_PORT") 2>/dev/null && break; sleep 0.1; done
  echo "smtp on 127.0.0.1:$SMTP_PORT, mail in $RUN/mail.log" ;;
stop)
  [ -s "$PID" ] && kill "$(cat "$PID")" 2>/dev/null || true
  rm -f "$PID"; echo "smtp stopped" ;;
*) echo "usage: $0 start|stop"; exit 2 ;;
esac
