#!/usr/bin/env bash
# Builds every project of Security.slnx and runs all the xunit tests under Mono.
# The last line it prints reads "N passed, N failed".
set -o pipefail
cd "$(dirname "$0")"
dotnet build Security.slnx -nologo -clp:ErrorsOnly || exit 1
packages="${NUGET_PACKAGES:-$HOME/.nuget/packages}"
runner="$packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
results=build/test-results.xml
rm -f "$results"
# The server's trial marks go to a registry of the tests' own.
export MONO_REGISTRY_PATH="$PWD/build/test-registry"
rm -rf "$MONO_REGISTRY_PATH"
mono "$runner" build/*Tests/bin/Debug/net48/*Tests.dll -noshadow -nologo -xml "$results"
code=$?
passed=$(grep -o 'result="Pass"' "$results" 2>/dev/null | wc -l)
failed=$(grep -o 'result="Fail"' "$results" 2>/dev/null | wc -l)
echo "$passed passed, $failed failed"
[ "$code" -eq 0 ] && [ "$failed" -eq 0 ] && [ "$passed" -gt 0 ]
