#!/usr/bin/env bash
# Stands in for a GNSS or AIS receiver on a serial port: socat makes a pseudo-terminal at LINK and
# writes the sentences of FILE to it, each line ended by CR LF, once a second until stopped.
# Usage: stubs/gnss-receiver.sh LINK FILE
set -eu
if [ $# -ne 2 ]; then
    echo "usage: $0 LINK FILE" >&2
    exit 2
fi
while true; do
    sed 's/\r*$/\r/' "$2"
    sleep 1
done | socat -u STDIN "pty,raw,echo=0,link=$1"
