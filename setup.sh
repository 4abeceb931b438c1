#!/usr/bin/env bash
# Installs what building and running velbeVo needs on Debian 12 (run as root; safe to run twice).
set -euo pipefail
if ! command -v mono >/dev/null || ! command -v fastcgi-mono-server4 >/dev/null || ! command -v nginx >/dev/null; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-complete mono-fastcgi-server4 nginx postgresql >/dev/null
fi
command -v azurite-blob >/dev/null || npm install -g --silent azurite@3.37.0 >/dev/null
command -v dotnet >/dev/null || { echo "the .NET SDK (dotnet) is needed to build" >&2; exit 1; }
