#!/usr/bin/env bash
# Builds the solution and runs every test under Mono with xunit's console runner; ends with "N passed, N failed".
set -u
cd "$(dirname "$0")/.."
dotnet build Evnono.slnx -nologo -v q || exit 1
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe)
mono "$runner" tests/site/bin/Evnono.Tests.dll -noshadow -parallel none -xml tests/site/bin/results.xml "$@"
rc=$?
[ -f tests/site/bin/results.xml ] || { echo "0 passed, 1 failed"; exit 1; }
total=$(grep -o 'total="[0-9]*"' tests/site/bin/results.xml | head -1 | tr -dc 0-9)
failed=$(grep -o 'failed="[0-9]*"' tests/site/bin/results.xml | head -1 | tr -dc 0-9)
errors=$(grep -o 'errors="[0-9]*"' tests/site/bin/results.xml | head -1 | tr -dc 0-9)
failed=$((failed + ${errors:-0}))
echo "$((total - failed)) passed, $failed failed"
[ "$rc" -eq 0 ] && [ "$failed" -eq 0 ]
