#!/usr/bin/env bash
# Stand-in for the serial cable to a module: a socat pty pair whose program end is a link named as the caller
# wants (the demo: COM5 in its working directory, since Mono opens a port name as a path), with the module
# stand-in (stubs/ModuleStandIn) answering on the other end.
#
#   module-link.sh shim                               build stubs/ptyshim/bin/ptyshim.so if needed, print its path
#   module-link.sh start DIR [NAME] [STAND-IN OPTIONS]  link DIR/NAME (default COM5) <-> stand-in; pids in DIR/NAME.pids
#   module-link.sh stop DIR [NAME]                    stop what start started there
#
# STAND-IN OPTIONS go to ModuleStandIn.exe (default --protocol wifi; e.g. --settings FILE --state FILE --log).
# The program that opens DIR/NAME with Mono's SerialPort must run with LD_PRELOAD set to the shim's path.
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"

shim() {
  local src="$here/ptyshim/ptyshim.c" out="$here/ptyshim/bin/ptyshim.so"
  if [ ! -f "$out" ] || [ "$src" -nt "$out" ]; then
    mkdir -p "$(dirname "$out")"
    gcc -shared -fPIC -O2 -Wall -o "$out" "$src" -ldl
  fi
  echo "$out"
}

case "${1:-}" in
  shim)
    shim
    ;;
  start)
    dir="$(cd "${2:?usage: $0 start DIR [NAME] [OPTIONS]}" && pwd)"; shift 2
    name=COM5; if [ $# -gt 0 ] && [ "${1#--}" = "$1" ]; then name="$1"; shift; fi
    pids="$dir/$name.pids"
    [ -f "$pids" ] && { echo "already started: $pids" >&2; exit 1; }
    so="$(shim)"
    exe="$here/ModuleStandIn/bin/Debug/net48/ModuleStandIn.exe"
    [ -f "$exe" ] || dotnet build "$here/ModuleStandIn/ModuleStandIn.csproj" -v q -nologo >&2
    : >"$dir/$name.log"
    socat pty,raw,echo=0,link="$dir/$name" pty,raw,echo=0,link="$dir/$name.module" >>"$dir/$name.log" 2>&1 &
    echo $! >"$pids"
    for _ in $(seq 100); do [ -e "$dir/$name.module" ] && [ -e "$dir/$name" ] && break; sleep 0.05; done
    [ -e "$dir/$name.module" ] || { echo "socat did not start, see $dir/$name.log" >&2; "$0" stop "$dir" "$name"; exit 1; }
    [ $# -gt 0 ] || set -- --protocol wifi
    mono "$exe" --serial "$dir/$name.module" "$@" >>"$dir/$name.log" 2>&1 &
    echo $! >>"$pids"
    # ready once the stand-in has opened its end
    for _ in $(seq 200); do grep -q "module stand-in .* on $dir/$name.module" "$dir/$name.log" 2>/dev/null && break; sleep 0.05; done
    echo "LD_PRELOAD=$so"
    ;;
  stop)
    dir="${2:?usage: $0 stop DIR [NAME]}"; name="${3:-COM5}"; pids="$dir/$name.pids"
    [ -f "$pids" ] || exit 0
    # socat first: its end going away ends the stand-in; then make sure the stand-in is gone.
    while read -r pid; do
      kill "$pid" 2>/dev/null || true
      for _ in $(seq 50); do kill -0 "$pid" 2>/dev/null || break; sleep 0.1; done
    done <"$pids"
    rm -f "$pids" "$dir/$name" "$dir/$name.module"
    ;;
  *)
    sed -n '2,13p' "$0" >&2; exit 2
    ;;
esac
