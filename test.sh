#!/usr/bin/env bash
# Installs what the portal needs (when missing and run as root), builds it and its stand-ins,
# and runs the tests.
set -euo pipefail
cd "$(dirname "$0")"

need=""
for p in mono-complete mono-fastcgi-server4 nginx-light python3-pyftpdlib python3-aiosmtpd openssl; do
    dpkg -s "$p" >/dev/null 2>&1 || need="$need $p"
done
if [ -n "$need" ] && [ "$(id -u)" = 0 ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $need
fi

dotnet build src/edicenter.csproj
dotnet build stubs/SqlServer
if [ -d tests ]; then
    dotnet test tests
fi
