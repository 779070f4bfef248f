#!/bin/sh
# A stand-in for the driver's registry scripts (32/registry.cmd, 64/registry64.cmd): in place of the
# driver's registry entries, it keeps the file "registered" beside itself.
record="$(dirname "$0")/registered"
case "$1" in
    install) [ ! -e "$record" ] && echo "$0" > "$record" ;;
    uninstall) [ -e "$record" ] && rm "$record" ;;
    *) exit 1 ;;
esac
