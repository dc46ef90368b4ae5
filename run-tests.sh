#!/usr/bin/env bash
# Builds the plugin, the stand-ins and the tests, then runs the tests under Mono.
# Needs PostgreSQL with the database named in tests/App_Data/Settings.txt (see .ci/run).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build CopyProductAttribute.slnx -nologo -v q
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" tests/bin/Debug/net48/Tests.dll -parallel none "$@"
