#!/usr/bin/env bash
# Builds and starts the program as start.sh does, runs the tests in tests/, stops what it started,
# and exits with the tests' status.
raiz="$(cd "$(dirname "$0")" && pwd)"
exec "$raiz/start.sh" dotnet test "$raiz/tests"
