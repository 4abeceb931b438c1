#!/usr/bin/env bash
# Starts the web application on http://127.0.0.1:8080 (as root): the services it needs, then
# fastcgi-mono-server4 on 127.0.0.1:9000 and nginx in front of it, in the foreground;
# with --background both keep running after the script returns (the tests use this).
set -euo pipefail
app="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
base=/var/tmp/velbevo
answers() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }
bash "$app/../services.sh"
dotnet build "$app/velbeVo.csproj" -nologo -v:q
mkdir -p "$base/nginx-temp" "$base/images" "$app/velbeVoImages/emailattachments" "$app/Uploads"
sed "s|@APP@|$app|g; s|@BASE@|$base|g" "$app/nginx.conf" > "$base/nginx.conf"
export MONO_IOMAP=all
if ! answers 9000; then
  setsid nohup fastcgi-mono-server4 --applications=/:"$app" --socket=tcp:127.0.0.1:9000 >>"$base/fastcgi.log" 2>&1 < /dev/null &
fi
echo "velbeVo web application on http://127.0.0.1:8080 (sign in as admin / admin)"
if [ "${1:-}" = "--background" ]; then
  if ! answers 8080; then
    setsid nohup nginx -c "$base/nginx.conf" >>"$base/nginx-error.log" 2>&1 < /dev/null &
  fi
  for _ in $(seq 1 120); do
    [ "$(curl -s -o /dev/null -w '%{http_code}' http://127.0.0.1:8080/Account/Login)" = 200 ] && exit 0
    sleep 1
  done
  echo "start-web.sh: the web application did not answer; see $base/fastcgi.log" >&2
  exit 1
fi
exec nginx -c "$base/nginx.conf"
