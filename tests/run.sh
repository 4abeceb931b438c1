#!/usr/bin/env bash
# Builds the solution and runs every test under Mono; prints "N passed, N failed" last.
set -uo pipefail
cd "$(dirname "$0")/.."
bash services.sh || exit 1
dotnet build velbeVo.slnx -nologo -v:q || exit 1
# The web application, served as its start command serves it, for the tests that open its pages.
bash 001_velbeVo/start-web.sh --background >/dev/null || exit 1
mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
  tests/bin/Debug/net48/velbeVo.Tests.dll -noshadow -xml tests/bin/results.xml
code=$?
python3 - <<'PY'
import xml.etree.ElementTree as ET
a = ET.parse("tests/bin/results.xml").getroot().find("assembly")
print(f"{a.get('passed')} passed, {int(a.get('failed')) + int(a.get('errors', 0))} failed")
PY
exit $code
