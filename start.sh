#!/usr/bin/env bash
# Builds the site, lays it out in a folder of its own and serves it on 127.0.0.1
# (port $1, 8080 unless given) with Apache and mod_mono, in the foreground until stopped
# (Ctrl-C, or SIGTERM to the process, which is Apache's).
# The test server's folder is $TITAN_TEST_DATA, made if missing (default: /tmp/titan-test-data).
set -e
cd "$(dirname "$0")"
port=${1:-8080}
data=${TITAN_TEST_DATA:-/tmp/titan-test-data}
run=/tmp/backend-site-$port
rm -rf "$run"
mkdir -p "$run"

dotnet build BackEnd.csproj -nologo -v q -clp:ErrorsOnly -o "$run/build"
mkdir -p "$run/site/bin"
tar -C src --exclude='*.cs' -cf - . | tar -C "$run/site" -xf -
cp "$run/build/BackEnd.dll" "$run/site/bin/"

if [ ! -d "$data" ]; then
    mkdir -p "$data"
    [ "$(id -u)" != 0 ] || chown www-data: "$data"
fi
[ "$(id -u)" != 0 ] || chown www-data: "$run"

cat > "$run/apache.conf" <<CONF
ServerName 127.0.0.1
Listen 127.0.0.1:$port
User www-data
Group www-data
PidFile $run/apache.pid
DefaultRuntimeDir $run
ErrorLog /dev/stderr
LoadModule mpm_prefork_module /usr/lib/apache2/modules/mod_mpm_prefork.so
LoadModule authz_core_module /usr/lib/apache2/modules/mod_authz_core.so
LoadModule mime_module /usr/lib/apache2/modules/mod_mime.so
LoadModule mono_module /usr/lib/apache2/modules/mod_mono.so
TypesConfig /etc/mime.types
DocumentRoot $run/site
MonoServerPath default /usr/bin/mod-mono-server4
MonoApplications default "/:$run/site"
MonoUnixSocket default $run/mod_mono.sock
MonoSetEnv default TITAN_TEST_DATA=$data
<Location />
    SetHandler mono
</Location>
CONF

echo "Serving http://127.0.0.1:$port/ (test server folder: $data)"
exec /usr/sbin/apache2 -f "$run/apache.conf" -DFOREGROUND
