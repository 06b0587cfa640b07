#!/usr/bin/env bash
# Installs Debian's redis-server when it is missing and starts it on 127.0.0.1:6379, keeping its
# data in Data/dump.rdb (ignored by git) so that roles outlive a restart.
set -euo pipefail
data="$(cd "$(dirname "$0")/.." && pwd)/Data"
mkdir -p "$data"
if ! command -v redis-server >/dev/null; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq redis-server >/dev/null
fi
if ! redis-cli -h 127.0.0.1 -p 6379 ping >/dev/null 2>&1; then
    redis-server --bind 127.0.0.1 --port 6379 --daemonize yes --dir "$data" --dbfilename dump.rdb --save "1 1" --appendonly no >/dev/null
fi
for _ in $(seq 50); do
    redis-cli -h 127.0.0.1 -p 6379 ping >/dev/null 2>&1 && exit 0
    sleep 0.1
done
echo "redis-server did not start" >&2
exit 1
