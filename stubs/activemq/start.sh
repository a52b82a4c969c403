#!/usr/bin/env bash
# Starts the message broker for development and tests: Debian's activemq package (installed when
# missing) with the config next to this script (STOMP on 127.0.0.1:61613), in the background, and
# waits until the port answers. Does nothing when the port already answers.
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
port=61613
answers() { (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; }
if answers; then
    exit 0
fi
if [ ! -x /usr/bin/activemq ]; then
    apt-get update -qq >/dev/null
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq activemq >/dev/null
fi
base="${TMPDIR:-/tmp}/backend-activemq"
mkdir -p "$base/data" "$base/tmp"
ACTIVEMQ_BASE="$base" ACTIVEMQ_CONF="$here" ACTIVEMQ_DATA="$base/data" ACTIVEMQ_TMP="$base/tmp" \
    ACTIVEMQ_PIDFILE="$base/activemq.pid" ACTIVEMQ_USER="" \
    nohup /usr/bin/activemq console "xbean:file:$here/activemq.xml" >"$base/activemq.log" 2>&1 &
for _ in $(seq 1 120); do
    if answers; then
        exit 0
    fi
    sleep 1
done
echo "broker did not answer on 127.0.0.1:$port; see $base/activemq.log" >&2
exit 1
