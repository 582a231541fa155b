#!/bin/sh
# Builds everything and runs the tests under Mono (with a virtual display: the driver's links create a form).
set -e
cd "$(dirname "$0")"
dotnet build Torleria.slnx
export MONO_IOMAP=all
xvfb-run -a mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" tests/bin/Torleria.Tests.dll -parallel none -noshadow "$@"
