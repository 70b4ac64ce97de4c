#!/bin/bash
# Builds the solution and runs the tests under Mono with the xunit console runner.
set -e
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build PhoneService.slnx -nologo -v q
mono "$HOME/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" tests/bin/Debug/net48/Tests.dll -parallel none "$@"
