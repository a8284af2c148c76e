#!/usr/bin/env bash
# Builds the native stand-ins (stubs/native/*.c) into stubs/native/out/, each named exactly as
# the C# [DllImport] names it. Not for Windows, where the real libraries are used.
set -euo pipefail
cd "$(dirname "$0")"
mkdir -p out
while read -r src lib; do
	[ -f "$src" ] || continue
	gcc -shared -fPIC -O2 -Wall -Wextra -o "out/$lib" "$src" -lm
done <<'LIST'
foundation.c taldetecFoundationWin64.dll
common.c taldetecCommonWin64.dll
storage.c taldetecStorageWin64.dll
watch.c taldetecWatchWin64.dll
admin.c taldetecAdminWin64.dll
audio.c taldetecAudioWin64.dll
idle.c PKIdleCsSampler.dll
core.c PKCore.dll
decoder.c PKDecoder.dll
fisheye.c G2FishEye.dll
LIST
