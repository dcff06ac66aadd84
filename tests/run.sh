#!/usr/bin/env bash
# Builds the solution and runs the tests under Mono (there is no .NET Framework here); prints "N passed, N failed".
set -eu
cd "$(dirname "$0")/.."
dotnet build GaldaRix.sln -c Release -nologo -v quiet -clp:ErrorsOnly
packages=$(dotnet nuget locals global-packages --list | sed 's/^[^:]*: *//')
status=0
MONO_IOMAP=all mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
    tests/GaldaRix.Tests/bin/Release/net48/GaldaRix.Tests.dll -noshadow -xml tests/results.xml || status=$?
python3 - <<'PY'
import xml.etree.ElementTree as ET
runs = ET.parse("tests/results.xml").getroot().findall("assembly")
failed = sum(int(a.get("failed")) + int(a.get("errors")) for a in runs)
passed = sum(int(a.get("passed")) for a in runs)
print(f"{passed} passed, {failed} failed")
PY
exit $status
