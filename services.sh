#!/usr/bin/env bash
# Starts what every velbeVo program needs, on loopback (as root; safe to run again): the database
# (PostgreSQL behind the SQL Server stand-in; --reset re-creates it), the outside API stand-in and
# blob storage (Azurite).
set -euo pipefail
here="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
base=/var/tmp/velbevo
answers() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }
bash "$here/stubs/SqlServer/start.sh" "$@"
bash "$here/stubs/OutsideApis/start.sh"
if ! answers 10000; then
  mkdir -p "$base/azurite"
  setsid nohup azurite-blob --blobHost 127.0.0.1 --blobPort 10000 --location "$base/azurite" --skipApiVersionCheck \
    >>"$base/azurite.log" 2>&1 < /dev/null &
  for _ in $(seq 1 60); do answers 10000 && break; sleep 0.5; done
  answers 10000 || { echo "services.sh: Azurite did not start; see $base/azurite.log" >&2; exit 1; }
fi
echo "Blob storage (Azurite) on 127.0.0.1:10000"
