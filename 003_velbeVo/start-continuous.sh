#!/usr/bin/env bash
# Starts the continuous service in the foreground (Enter or Ctrl+C stops it): the services it needs,
# a build, and the mailbox folders its settings name under the Exchange stand-in's root.
set -euo pipefail
here="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
bash "$here/../services.sh"
dotnet build "$here/ContinuousService.csproj" -nologo -v:q
out="$here/bin/ContinuousService/Debug/net48"
config="$out/velbeVo.ContinuousService.exe.config"
setting() { sed -n "s|.*<add key=\"$1\" value=\"\([^\"]*\)\".*|\1|p" "$config"; }
root="$(setting ExchangeStandInRoot)"
# Every mailbox an address setting names gets an Inbox; the service's own one also the folders
# received mail is filed into.
for address in $(grep -o 'value="[^"@]*@velbevo\.local"' "$config" | cut -d'"' -f2 | tr 'A-Z' 'a-z' | sort -u); do
  mkdir -p "$root/$address/Inbox"
done
own="$(setting email | tr 'A-Z' 'a-z')"
mkdir -p "$root/$own/Processed" "$root/$own/Spam" "$root/$own/SuspectedDuplicates"
cd "$out"
exec mono velbeVo.ContinuousService.exe --console
