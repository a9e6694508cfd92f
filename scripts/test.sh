#!/usr/bin/env bash
# Builds the library, serves the example on 127.0.0.1 (scripts/example.sh), runs every test, then stops what it started.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
trap '"$root/scripts/example.sh" stop' EXIT
"$root/scripts/example.sh"
dotnet test "$root/tests/CaltaDor.Web.UI.Tests.csproj" -nologo
