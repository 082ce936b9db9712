#!/bin/sh
# Stand-in for the programs that the launcher starts (AutoUpdater.exe, ocr_beldarex.exe,
# ocr_beldarex_x64.exe, setup_102249303_9510044.exe): not those programs. It appends its own
# file name and its arguments, as one line, to started.txt in its working folder.
echo "$(basename "$0")" "$@" >> started.txt
