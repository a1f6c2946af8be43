#!/bin/bash
# Builds the solution, starts the hosts the tests need, runs every test under mono and stops the
# hosts again. The last line is "N passed, N failed".
set -uo pipefail
ROOT=$(cd "$(dirname "$0")/.." && pwd)
cd "$ROOT"
export MONO_IOMAP=all
dotnet build Security.sln -nologo -v q || { echo "0 passed, 1 failed"; exit 1; }
scripts/dc.sh start >/dev/null
scripts/smtp.sh start >/dev/null
scripts/sql.sh stop >/dev/null; rm -rf .run/sql/data; scripts/sql.sh start >/dev/null
# The README's command that makes the product's database; a failure counts as a failed test.
created=0; scripts/sql.sh create >/dev/null || { echo "scripts/sql.sh create failed" >&2; created=1; }
OUT=$ROOT/.run/tests; mkdir -p "$OUT"; rm -f "$OUT/results.xml"
BIN=tests/Security.Tests/bin/Debug/net48
mono --debug $BIN/xunit.console.exe $BIN/Security.Tests.dll -nologo -noappdomain -parallel none -xml "$OUT/results.xml"
rc=$?
scripts/smtp.sh stop >/dev/null
scripts/sql.sh stop >/dev/null
scripts/dc.sh stop 2>/dev/null
if [ -f "$OUT/results.xml" ]; then
  read -r passed failed < <(grep -o '<assembly [^>]*>' "$OUT/results.xml" | \
    sed -E 's/.* passed="([0-9]+)" failed="([0-9]+)".*/\1 \2/')
else
  passed=0; failed=1
fi
failed=$((failed + created))
echo "$passed passed, $failed failed"
[ "$rc" = 0 ] && [ "$failed" = 0 ]
