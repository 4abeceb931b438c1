#!/usr/bin/env bash
# Starts the web application on http://127.0.0.1:8080 (as root): the services it needs, then
# fastcgi-mono-server4 on 127.0.0.1:9000 and nginx in front of it, in the foreground.
set -euo pipefail
app="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
base=/var/tmp/velbevo
bash "$app/../services.sh"
dotnet build "$app/velbeVo.csproj" -nologo -v:q
mkdir -p "$base/nginx-temp" "$base/images"
sed "s|@APP@|$app|g; s|@BASE@|$base|g" "$app/nginx.conf" > "$base/nginx.conf"
export MONO_IOMAP=all
fastcgi-mono-server4 --applications=/:"$app" --socket=tcp:127.0.0.1:9000 --printlog >>"$base/fastcgi.log" 2>&1 &
fcgi=$!
trap 'kill $fcgi 2>/dev/null' EXIT
echo "velbeVo web application on http://127.0.0.1:8080 (sign in as admin / admin)"
nginx -c "$base/nginx.conf"
