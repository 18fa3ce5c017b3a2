#!/usr/bin/env bash
# ./run.sh test: builds and runs the tests. ./run.sh start: builds and starts the service with its stand-ins.
# Installs Mono with apt-get when it is missing.
set -euo pipefail
cd "$(dirname "$0")"

if ! command -v mono >/dev/null; then
    apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-complete >/dev/null
fi

dotnet build stubs/Installer -nologo -v q
# The backend stand-in, at the port of BackendUrl.Production in src/App.config
python3 -m http.server 28387 --bind 127.0.0.1 --directory stubs/backend >/dev/null 2>&1 &
backend=$!
trap 'kill $backend 2>/dev/null || true' EXIT

case "${1:-}" in
    test)
        dotnet test tests/DSARestService.Tests -nologo ;;
    start)
        dotnet build src -nologo -v q
        mono src/bin/Debug/net48/DSARestService.exe ;;
    *)
        echo "usage: $0 test|start" >&2
        exit 2 ;;
esac
