#!/usr/bin/env bash
# Stand-in for the TAS datahub, Fivewin and Btrak APIs: starts server.js on 127.0.0.1:18080 unless something answers there.
# Usage: start.sh   (safe to run again; requests and stored posts are logged to /var/tmp/velbevo/outside-apis.log)
set -euo pipefail
here="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
base=/var/tmp/velbevo
port=18080
answers() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }

if ! answers "$port"; then
  mkdir -p "$base"
  setsid nohup node "$here/server.js" "$port" >>"$base/outside-apis.log" 2>&1 < /dev/null &
  for _ in $(seq 1 40); do answers "$port" && break; sleep 0.25; done
  answers "$port" || { echo "start.sh: the outside APIs stand-in did not start; see $base/outside-apis.log" >&2; exit 1; }
fi
echo "Outside APIs stand-in (TAS datahub, Fivewin, Btrak) on 127.0.0.1:$port"
