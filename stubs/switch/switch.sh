#!/usr/bin/env bash
# Stand-in for the video switcher, a serial device this machine lacks. It builds ioctl.so (give it
# to the program with LD_PRELOAD), makes a pty with socat whose end for the program is $1
# (/tmp/vstudio2-switch by default, as src/init.xml names it), and prints each command line that
# the switcher receives.
set -eu
here=$(cd "$(dirname "$0")" && pwd)
gcc -shared -fPIC -o "$here/ioctl.so" "$here/ioctl.c" -ldl
socat -u pty,raw,echo=0,link="${1:-/tmp/vstudio2-switch}" STDOUT | while IFS= read -r -d $'\r' line; do
    echo "$line"
done
