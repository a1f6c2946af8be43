#!/bin/bash
# Starts or stops one of the Windows services from its build output under mono-service.
# usage: scripts/service.sh adcn|adrs|adrm start|stop
#   adcn  ADChangeNotification (002_ADChangeNotifierService)
#   adrs  ADReporterSchedulerService (003_ADReporterScheduler)
#   adrm  ADRMBoxSizeNotifier, the service reports (004_ADRMBoxSizeNotifier)
# The lock file under .run/<name>/ holds the service's pid; stop sends it SIGTERM (OnStop).
set -euo pipefail
ROOT=$(cd "$(dirname "$0")/.." && pwd)
export MONO_IOMAP=all
case "${1:-}" in
  adcn) BIN=$ROOT/002_ADChangeNotifierService/bin/${CONFIG:-Debug}/net48; EXE=ADChangeNotifierService.exe ;;
  adrs) BIN=$ROOT/003_ADReporterScheduler/bin/${CONFIG:-Debug}/net48; EXE=ADReporterScheduler.exe ;;
  adrm) BIN=$ROOT/004_ADRMBoxSizeNotifier/bin/${CONFIG:-Debug}/net48; EXE=ADRMBoxSizeNotifier.exe ;;
  *) echo "usage: $0 adcn|adrs|adrm start|stop"; exit 2 ;;
esac
RUN=$ROOT/.run/$1; LOCK=$RUN/service.lock
mkdir -p "$RUN"
case "${2:-}" in
start)
  rm -f "$LOCK"
  mono-service -l:"$LOCK" -d:"$BIN" -m:"$1" "$BIN/$EXE"
  for i in $(seq 1 100); do [ -s "$LOCK" ] && break; sleep 0.1; done
  [ -s "$LOCK" ] || { echo "$1 did not start"; exit 1; }
  echo "$1 started, pid $(cat "$LOCK")" ;;
stop)
  [ -s "$LOCK" ] || { echo "$1 is not running"; exit 0; }
  PID=$(cat "$LOCK"); kill "$PID" 2>/dev/null || true
  for i in $(seq 1 100); do kill -0 "$PID" 2>/dev/null || break; sleep 0.1; done
  if kill -0 "$PID" 2>/dev/null; then kill -9 "$PID"; fi
  rm -f "$LOCK"
  echo "$1 stopped, pid $PID" ;;
*) echo "usage: $0 $1 start|stop"; exit 2 ;;
esac
