#!/bin/bash
# Starts the launcher as a user would, in FOLDER (default run/), with the stand-in from stubs/
# under the names of the programs that it starts. An empty NPOI.dll in FOLDER skips the notice.
# When nothing listens on 127.0.0.1:443, it first starts the site stand-in, stubs/site.py.
here=$(cd "$(dirname "$0")/.." && pwd)
site=$here/stubs/site
listens() { (exec 3<>/dev/tcp/127.0.0.1/443) 2>/dev/null; }
if ! listens
then
    mkdir -p "$site" && cd "$site" || exit 1
    if [ ! -f site.crt ]
    then
        openssl req -x509 -newkey rsa:2048 -nodes -days 365 -subj /CN=jm_ocr_auto-stand-in-ca -keyout ca.key -out ca.crt
        openssl req -newkey rsa:2048 -nodes -subj /CN=it.ocrvendor.example -addext subjectAltName=DNS:it.ocrvendor.example -keyout site.key -out site.csr
        openssl x509 -req -in site.csr -CA ca.crt -CAkey ca.key -CAcreateserial -days 365 -copy_extensions copy -out site.crt
        cp ca.crt /usr/local/share/ca-certificates/jm_ocr_auto-stand-in.crt && update-ca-certificates
    fi
    grep -q ' it.ocrvendor.example$' /etc/hosts || echo '127.0.0.1 it.ocrvendor.example' >> /etc/hosts
    python3 "$here/stubs/site.py" >> site.log 2>&1 &
    for i in $(seq 50)
    do
        listens && break
        sleep 0.2
    done
    echo "The site stand-in's output goes to $site/site.log"
    cd - > /dev/null
fi
folder=${1:-run}
mkdir -p "$folder"
for name in AutoUpdater.exe ocr_beldarex.exe ocr_beldarex_x64.exe setup_102249303_9510044.exe
do
    cp "$here/stubs/standin.sh" "$folder/$name"
done
cd "$folder" && exec mono "$here/src/bin/Debug/net48/jm_ocr_auto.exe"
