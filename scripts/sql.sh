#!/bin/bash
# start|stop the SQL Server stand-in (stubs/SqlServer, a TDS server over SQLite files) on
# 127.0.0.1:${SQL_PORT:-1433}; databases in .run/sql/data, pid in .run/sql/sql.pid, log in .run/sql/sql.log.
#   sql.sh create [NAME]   creates database NAME (TORTATIA_AD_MANAGER_PRO) with the installer's own
#                          DatabaseInstaller (003) from its Schema.sql, unless it exists.
# Builds nothing: run `dotnet build Security.sln` first.
set -u
ROOT="$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)"
RUN="$ROOT/.run/sql"
PIDFILE="$RUN/sql.pid"
PORT="${SQL_PORT:-1433}"
EXE="$ROOT/stubs/SqlServer/bin/Debug/net48/SqlServerStub.exe"

running() { [ -f "$PIDFILE" ] && kill -0 "$(cat "$PIDFILE")" 2>/dev/null; }

case "${1:-}" in
  start)
    if running; then echo "sql: already running (pid $(cat "$PIDFILE"))"; exit 0; fi
    [ -f "$EXE" ] || { echo "sql: $EXE not built" >&2; exit 1; }
    mkdir -p "$RUN/data"
    nohup mono "$EXE" "Port=$PORT" "DataFolder=$RUN/data" >>"$RUN/sql.log" 2>&1 &
    echo $! > "$PIDFILE"
    for _ in $(seq 1 100); do
      if (exec 3<>"/dev/tcp/127.0.0.1/$PORT") 2>/dev/null; then echo "sql: listening on 127.0.0.1:$PORT (pid $(cat "$PIDFILE"))"; exit 0; fi
      running || break
      sleep 0.2
    done
    echo "sql: did not start, see $RUN/sql.log" >&2; tail -5 "$RUN/sql.log" >&2; exit 1
    ;;
  stop)
    if running; then
      PID=$(cat "$PIDFILE"); kill "$PID"
      for _ in $(seq 1 50); do kill -0 "$PID" 2>/dev/null || break; sleep 0.1; done
      echo "sql: stopped"
    else
      echo "sql: not running"
    fi
    rm -f "$PIDFILE"
    ;;
  create)
    DB="${2:-TORTATIA_AD_MANAGER_PRO}"
    cat > "$RUN/create.csx" <<CSX
var p = new TortatiaMSIConfigurator.ConfigurationParameters { DatabaseName = "$DB" };
var i = new TortatiaMSIConfigurator.DatabaseInstaller(p);
var s = i.PrepareConnectionString("127.0.0.1", 1, "sa", "Passw0rd!Test", "$PORT");
if (i.CheckDatabaseExistence(s, p.DatabaseName)) { System.Console.WriteLine("sql: database $DB exists"); } else { i.CreateDatabase(s); System.Console.WriteLine("sql: database $DB created"); }
CSX
    # csharp exits 0 even when the script fails: only its own last line tells.
    OUT=$(csharp -r:"$ROOT/003_ADReporterScheduler/bin/Debug/net48/ADReporterScheduler.exe" "$RUN/create.csx" 2>&1)
    echo "$OUT"
    [[ "$OUT" == "sql: database $DB "* ]]
    ;;
  *)
    echo "usage: $0 start|stop|create [NAME]" >&2; exit 2
    ;;
esac
