#!/usr/bin/env bash
# Builds everything into bin/ and runs all tests under Mono on a virtual X display.
set -e
cd "$(dirname "$0")"
dotnet build Security.sln -nologo -v q
# Tests write HKLM: keep it in a scratch registry rather than /etc/mono/registry.
export MONO_REGISTRY_PATH="${MONO_REGISTRY_PATH:-$(mktemp -d)}"
exec xvfb-run -a -s "-screen 0 1280x1024x24" mono "$HOME/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" bin/Tests.dll -parallel none -noshadow
