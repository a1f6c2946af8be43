#!/usr/bin/env bash
# dc.sh - a Samba Active Directory domain controller on 127.0.0.1 (Debian's samba), the stand-in for
# the customer's Windows DC. State lives in <repo>/.run/dc; a tar snapshot taken right after
# provisioning makes `reset` fast.
#   dc.sh start   install packages if missing, provision on first use, start (no-op if running)
#   dc.sh stop    stop samba by the pid in its pid file
#   dc.sh reset   stop, restore the freshly provisioned database, start
# Settings: DC_REALM (TEST.LOCAL), DC_DOMAIN (TEST), DC_ADMIN_PASS (Passw0rd!Test), DC_TIMEOUT (120 s).
set -euo pipefail

ROOT=$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)
DC_DIR="$ROOT/.run/dc"
DC_REALM=${DC_REALM:-TEST.LOCAL}
DC_DOMAIN=${DC_DOMAIN:-TEST}
DC_ADMIN_PASS=${DC_ADMIN_PASS:-Passw0rd!Test}
DC_TIMEOUT=${DC_TIMEOUT:-120}
CONF="$DC_DIR/etc/smb.conf"
PIDFILE="$DC_DIR/run/samba.pid"
PRISTINE="$DC_DIR.pristine.tar"
TAR_OPTS=(--xattrs --xattrs-include='*' --acls)

log() { echo "[dc] $*" >&2; }

install_packages() {
  local p missing=""
  for p in samba samba-ad-provision samba-dsdb-modules samba-vfs-modules ldap-utils ldb-tools attr openssl; do
    dpkg-query -W -f='${Status}' "$p" 2>/dev/null | grep -q "install ok installed" || missing="$missing $p"
  done
  [ -z "$missing" ] && return 0
  log "installing:$missing"
  # policy-rc.d exit 101 keeps the package scripts from starting Debian's own samba services.
  local made=0
  [ -e /usr/sbin/policy-rc.d ] || { printf '#!/bin/sh\nexit 101\n' >/usr/sbin/policy-rc.d; chmod 755 /usr/sbin/policy-rc.d; made=1; }
  export DEBIAN_FRONTEND=noninteractive
  apt-get install -y --no-install-recommends $missing >/dev/null 2>&1 \
    || { apt-get update >/dev/null 2>&1 && apt-get install -y --no-install-recommends $missing >/dev/null; }
  [ $made = 1 ] && rm -f /usr/sbin/policy-rc.d
  return 0
}

provision() {
  log "provisioning $DC_REALM into $DC_DIR"
  rm -rf "$DC_DIR"; mkdir -p "$(dirname "$DC_DIR")"
  samba-tool domain provision --quiet --targetdir="$DC_DIR" --realm="$DC_REALM" --domain="$DC_DOMAIN" \
    --server-role=dc --dns-backend=NONE --adminpass="$DC_ADMIN_PASS" --host-name=dc1 --host-ip=127.0.0.1 \
    --option="netbios name = DC1" --option="interfaces = lo" --option="bind interfaces only = yes" \
    >"$DC_DIR.provision.log" 2>&1 || { log "provision failed, see $DC_DIR.provision.log"; exit 1; }
  mkdir -p "$DC_DIR/run" "$DC_DIR/log"
  # provision drops some options; set them in [global] (simple binds on plain 389, state under DC_DIR).
  local k v opts=(
    "server services=ldap, cldap, kdc" "ldap server require strong auth=no" "log file=$DC_DIR/log/log.%m"
    "pid directory=$DC_DIR/run" "ncalrpc dir=$DC_DIR/run/ncalrpc" "winbindd socket directory=$DC_DIR/run/winbindd"
    "ntp signd socket directory=$DC_DIR/run/ntp_signd" "unix password sync=no" "dns update command=/bin/true"
    "spn update command=/bin/true" "samba kcc command=/bin/true")
  for kv in "${opts[@]}"; do
    k=${kv%%=*}; v=${kv#*=}
    sed -i "/^\s*$k = /d" "$CONF"
    sed -i "s|^\[global\]$|[global]\n\t$k = $v|" "$CONF"
  done
  samba-tool domain passwordsettings set -s "$CONF" --complexity=off --min-pwd-age=0 --history-length=0 \
    --min-pwd-length=1 >/dev/null
  # The Exchange attributes and classes the code uses (exchange-schema.ldif), in the passes its
  # schemaUpdateNow entries separate: offline, a schema change is seen only by the next ldbmodify run.
  local part schema="CN=Schema,CN=Configuration,DC=${DC_REALM,,}"
  sed "s/@SCHEMA@/${schema//./,DC=}/" "$ROOT/scripts/exchange-schema.ldif" \
    | awk -v out="$DC_DIR/schema" 'BEGIN { RS = ""; ORS = "\n\n" } /schemaUpdateNow/ { n++; next } { print > (out (n + 0) ".ldif") }'
  for part in "$DC_DIR"/schema?.ldif; do
    ldbmodify -H "$DC_DIR/private/sam.ldb" --option="dsdb:schema update allowed=true" "$part" >>"$DC_DIR.provision.log" 2>&1 \
      || { log "schema extension failed, see $DC_DIR.provision.log"; exit 1; }
  done
  rm -f "$DC_DIR"/schema?.ldif
  # A key made now spares samba generating a 4096-bit one (about 11 s) on first start.
  local tls="$DC_DIR/private/tls"; mkdir -p "$tls"
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=dc1.${DC_REALM,,}" \
    -keyout "$tls/key.pem" -out "$tls/cert.pem" >/dev/null 2>&1
  cp "$tls/cert.pem" "$tls/ca.pem"; chmod 600 "$tls/key.pem"
  touch "$DC_DIR/.provisioned"
  tar "${TAR_OPTS[@]}" -C "$DC_DIR" -cf "$PRISTINE" .
}

running_pid() {
  local pid
  [ -f "$PIDFILE" ] && pid=$(tr -dc '0-9' <"$PIDFILE") && [ -n "$pid" ] \
    && [ "$(cat "/proc/$pid/comm" 2>/dev/null)" = samba ] && echo "$pid"
}

ldap_ready() {
  ldapsearch -x -o nettimeout=2 -H ldap://127.0.0.1 -D "Administrator@$DC_REALM" -w "$DC_ADMIN_PASS" \
    -b "" -s base dnsHostName >/dev/null 2>&1
}

start() {
  install_packages
  [ -f "$DC_DIR/.provisioned" ] || provision
  if running_pid >/dev/null; then log "already running (pid $(running_pid))"; return 0; fi
  if ss -ltnH 'sport = :389' | grep -q .; then log "port 389 is in use"; exit 1; fi
  mkdir -p "$DC_DIR/run" "$DC_DIR/log"
  setsid samba -F --debug-stdout -d 1 -M single -s "$CONF" >>"$DC_DIR/log/samba.out" 2>&1 </dev/null &
  local deadline=$(( $(date +%s) + DC_TIMEOUT ))
  until ldap_ready; do
    if [ "$(date +%s)" -ge "$deadline" ]; then log "no LDAP answer in ${DC_TIMEOUT}s"; tail -20 "$DC_DIR/log/samba.out" >&2; exit 1; fi
    sleep 0.2
  done
  log "samba pid $(running_pid) ready on ldap://127.0.0.1:389"
}

stop() {
  local pid
  if pid=$(running_pid); then
    kill -TERM "$pid"
    for _ in $(seq 1 300); do kill -0 "$pid" 2>/dev/null || break; sleep 0.1; done
    kill -0 "$pid" 2>/dev/null && kill -KILL "$pid" || true
    log "stopped samba pid $pid"
  fi
  rm -f "$PIDFILE"
}

case "${1:-}" in
  start) start ;;
  stop) stop ;;
  reset)
    stop
    if [ -f "$PRISTINE" ]; then
      rm -rf "$DC_DIR"; mkdir -p "$DC_DIR"; tar "${TAR_OPTS[@]}" -C "$DC_DIR" -xf "$PRISTINE"
    fi
    start ;;
  *) echo "usage: $0 start|stop|reset" >&2; exit 2 ;;
esac
