#!/bin/sh
# Starts the launcher as a user would, in FOLDER (default run/), with the stand-in from stubs/
# under the names of the programs that it starts. An empty NPOI.dll in FOLDER skips the notice.
here=$(cd "$(dirname "$0")/.." && pwd)
folder=${1:-run}
mkdir -p "$folder"
for name in AutoUpdater.exe ocr_beldarex.exe ocr_beldarex_x64.exe setup_102249303_9510044.exe
do
    cp "$here/stubs/standin.sh" "$folder/$name"
done
cd "$folder" && exec mono "$here/src/bin/Debug/net48/jm_ocr_auto.exe"
