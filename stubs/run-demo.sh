#!/usr/bin/env bash
# Runs the demo (002) as a user does, with the stand-ins it needs in place of the cloud and the module:
# builds it, starts the cloud stand-in (stubs/CloudStandIn) on a free 127.0.0.1 port, links COM5 in the demo's working
# directory to the Wi-Fi module stand-in (stubs/module-link.sh: socat pty pair + stubs/ModuleStandIn), runs the demo with
# Mono (the pty shim preloaded; at most RUN_DEMO_TIMEOUT seconds), and stops the stand-ins when it ends.
#   stubs/run-demo.sh            RUN_DEMO_NO_BUILD=1 skips the build (the tests use what `dotnet test` built)
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
root="$(dirname "$here")"
demo="$root/002_CalrebexAuthCollectionDemo/bin/Debug/net48"

if [ "${RUN_DEMO_NO_BUILD:-}" != 1 ]; then
  for p in "$root/002_CalrebexAuthCollectionDemo/Calrebex.AuthCollection.Demo.csproj" "$here/CloudStandIn/CloudStandIn.csproj" \
           "$here/ModuleStandIn/ModuleStandIn.csproj"; do
    dotnet build "$p" -v q -nologo >&2
  done
fi

log="$(mktemp -d)"
cloud_pid=""
stop() {
  "$here/module-link.sh" stop "$demo" COM5 || true
  if [ -n "$cloud_pid" ]; then kill "$cloud_pid" 2>/dev/null || true; wait "$cloud_pid" 2>/dev/null || true; fi
  rm -rf "$log"
}
trap stop EXIT

mono "$here/CloudStandIn/bin/Debug/net48/CloudStandIn.exe" 0 >"$log/cloud.log" 2>&1 &
cloud_pid=$!
for _ in $(seq 100); do grep -q "listening on" "$log/cloud.log" && break; sleep 0.1; done
url="$(sed -n 's/.*listening on //p' "$log/cloud.log")"
[ -n "$url" ] || { echo "cloud stand-in did not start:" >&2; cat "$log/cloud.log" >&2; exit 1; }

preload="$("$here/module-link.sh" start "$demo" COM5 | sed -n 's/^LD_PRELOAD=//p')"
cd "$demo"
CALREBEX_CLOUD_URL="$url" LD_PRELOAD="$preload" timeout "${RUN_DEMO_TIMEOUT:-300}" mono Calrebex.AuthCollection.Demo.exe
