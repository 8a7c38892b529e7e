#!/usr/bin/env bash
# Builds the whole solution and runs every test project under Mono with the xunit console runner.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build Daldarix.sln -nologo -v quiet
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
runner="$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
assemblies=()
for project in tests/*/*.Tests.csproj; do
    name=$(basename "$project" .csproj)
    assemblies+=("$(dirname "$project")/bin/Debug/net48/$name.dll")
done
MONO_IOMAP=all mono "$runner" "${assemblies[@]}" -noshadow -parallel none
