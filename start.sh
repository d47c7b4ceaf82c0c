#!/bin/bash
# Builds, then starts the program: the host stand-in, reading typed commands from stdin ("help" lists them).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build Muse.slnx -nologo -v quiet >&2
exec mono bin/MuseHost.exe "$@"
