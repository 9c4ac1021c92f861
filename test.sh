#!/usr/bin/env bash
# Builds everything and runs all tests under Mono (inside xvfb-run for the WinForms windows).
set -uo pipefail
cd "$(dirname "$0")"
dotnet build Security.slnx -nologo -v q || exit 1
export MONO_IOMAP=all
# a window or thread left alive must fail the run, not hang it
timeout 1200 xvfb-run -a mono "$HOME/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
  tests/bin/Debug/Security.Tests.dll -noshadow -noappdomain -parallel none "$@" | tee /tmp/security-tests.log
rc=$?
# the closing line in the plain form: N passed, N failed
sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/\1 \2 \3 \4/p' /tmp/security-tests.log |
  awk '{ printf "%d passed, %d failed, %d skipped\n", $1 - $2 - $3 - $4, $2 + $3, $4 }'
exit $rc
