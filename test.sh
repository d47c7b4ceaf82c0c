#!/bin/bash
# Builds every part, the host stand-in and the tests, then runs the tests under Mono.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build Muse.slnx -nologo -v quiet
runner="$(find "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48" -name xunit.console.exe | head -1)"
mono "$runner" bin/Tests.dll -noappdomain -parallel none "$@"
