#!/usr/bin/env bash
# Starts the Windows service (colour coding and report scheduler) in the foreground under Mono, after
# the database and blob storage; stops on Enter or Ctrl+C. Log: /var/tmp/velbevo/windows-service.log
set -euo pipefail
here="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
bash "$here/../services.sh"
dotnet build "$here/WindowsService.csproj" -nologo -v:q
exec mono "$here/bin/WindowsService/Debug/net48/velbeVo.WindowsService.exe" --console
