#!/usr/bin/env bash
# Zips each folder of src/ into the served file of the same name (.imod or .iat) next to this script.
cd "$(dirname "$0")" && for d in src/*/; do n=$(basename "$d"); rm -f "$n"; (cd "$d" && zip -qrXD "../../$n" .); done
