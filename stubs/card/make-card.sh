#!/usr/bin/env bash
# Stand-in for a smart card: makes a fresh SoftHSM2 token and, when asked, puts a link named
# after a maker's driver beside a program, so that Pkcs11.InitCryptokiFiles loads SoftHSM2 as
# that maker.
#   make-card.sh CARD_DIR USER_PIN SO_PIN [PROGRAM_DIR DRIVER_FILE]
# Prints the SOFTHSM2_CONF line to export before starting the program.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
dir=$(realpath -m "$1")
rm -rf "$dir/tokens"
mkdir -p "$dir/tokens"
sed "s|@TOKENDIR@|$dir/tokens|" "$here/softhsm2.conf" > "$dir/softhsm2.conf"
export SOFTHSM2_CONF="$dir/softhsm2.conf"
softhsm2-util --init-token --free --label "${CARD_LABEL:-NorsaVex card}" --pin "$2" --so-pin "$3" >/dev/null
if [ $# -ge 5 ]; then
  ln -sf "${SOFTHSM2_MODULE:-/usr/lib/softhsm/libsofthsm2.so}" "$4/$5"
fi
echo "export SOFTHSM2_CONF=$SOFTHSM2_CONF"
