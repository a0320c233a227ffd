#!/bin/bash
# Starts PostgreSQL, (re)creates the pridavik database from db/schema.sql and db/seed*.sql, builds,
# and serves the site with fastcgi-mono-server4 behind nginx on http://127.0.0.1:8080/. Re-runnable.
set -e
cd "$(dirname "$0")/.."
ROOT=$(pwd)
SRC=$ROOT/src
RUN=/tmp/pridavik
mkdir -p $RUN
# a pid file names a process of ours only while that process still runs the program named
ours() { [ -f $RUN/$1.pid ] && grep -qs "$2" /proc/$(cat $RUN/$1.pid)/cmdline; }

# the old fastcgi server first: it holds connections to the database
if ours fastcgi fastcgi-mono-server4; then
    kill "$(cat $RUN/fastcgi.pid)"
    for i in $(seq 1 10); do ours fastcgi fastcgi-mono-server4 && sleep 1; done
    ours fastcgi fastcgi-mono-server4 && kill -9 "$(cat $RUN/fastcgi.pid)"
fi

pg_lsclusters -h | grep -q '^15 *main' || pg_createcluster 15 main
pg_ctlcluster 15 main status >/dev/null || pg_ctlcluster 15 main start
PSQL="runuser -u postgres -- psql -v ON_ERROR_STOP=1 -q"
$PSQL -c "select 1 from pg_roles where rolname = 'pridavik'" -tA | grep -q 1 ||
    $PSQL -c "create role pridavik login password 'pridavik'"
$PSQL -c "drop database if exists pridavik with (force)"
$PSQL -c "create database pridavik owner pridavik"
export PGPASSWORD=pridavik
for f in db/schema.sql db/seed*.sql; do
    psql -v ON_ERROR_STOP=1 -q -h 127.0.0.1 -U pridavik -d pridavik -f $f
done
# new records are numbered after the largest seeded id
psql -q -h 127.0.0.1 -U pridavik -d pridavik -tA -c "select pg_get_serial_sequence(table_name, 'id'), table_name from information_schema.columns where column_name = 'id' and table_schema = 'public'" |
while IFS='|' read seq table; do
    psql -q -h 127.0.0.1 -U pridavik -d pridavik -c "select setval('$seq', coalesce((select max(id) from $table), 0) + 1, false)" >/dev/null
done

dotnet build src/PridaVik.csproj

# blank placeholders for the files the pages show: the default avatar and one blank file of each media kind
# that the seeded media records point at; uploads go beside them in dated folders
while read file data; do
    mkdir -p $(dirname $SRC/Files/$file)
    echo $data | base64 -d > $SRC/Files/$file
done <<FILES
Image/User3.png iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAAAAAA6fptVAAAACklEQVR42mP4DwABAQEAHLCMmQAAAABJRU5ErkJggg==
Image/blank.png iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAAAAAA6fptVAAAACklEQVR42mP4DwABAQEAHLCMmQAAAABJRU5ErkJggg==
Audio/blank.mp3 /+MYxAAAAANIAAAAAExBTUUzLjEwMFVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVV/+MYxDsAAANIAAAAAFVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVV/+MYxHYAAANIAAAAAFVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVV/+MYxLEAAANIAAAAAFVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVVV
Video/blank.webm GkXfo59ChoEBQveBAULygQRC84EIQoKEd2VibUKHgQJChYECGFOAZwEAAAAAAAGlEU2bdLpNu4tTq4QVSalmU6yBoU27i1OrhBZUrmtTrIHGTbuMU6uEElTDZ1OsggEMTbuMU6uEHFO7a1OsggGP7AEAAAAAAABZAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAVSalmoCrXsYMPQkBNgIRMYXZmV0GETGF2ZkSJiECPQAAAAAAAFlSua8GuAQAAAAAAADjXgQFzxYgAAAAAAAAAAZyBACK1nIN1bmSIgQCGhVZfVlA4g4EBI+ODhDuaygDgibCBELqBEJqBAhJUw2fRc3POY8CLY8WIAAAAAAAAAAFnyJhFo4dFTkNPREVSRIeLTGF2YyBsaWJ2cHhnyKJFo4hEVVJBVElPTkSHlDAwOjAwOjAxLjAwMDAwMDAwMAAAH0O2dajngQCjo4EAAIAQAgCdASoQABAAAEcIhYWImYSIAgIADA1gAP7/o94AHFO7a5G7j7OBALeK94EB8YIBYvCBAw==
File/blank.pdf JVBERi0xLjQKMSAwIG9iago8PCAvVHlwZSAvQ2F0YWxvZyAvUGFnZXMgMiAwIFIgPj4KZW5kb2JqCjIgMCBvYmoKPDwgL1R5cGUgL1BhZ2VzIC9LaWRzIFszIDAgUl0gL0NvdW50IDEgPj4KZW5kb2JqCjMgMCBvYmoKPDwgL1R5cGUgL1BhZ2UgL1BhcmVudCAyIDAgUiAvTWVkaWFCb3ggWzAgMCAyMDAgMjAwXSA+PgplbmRvYmoKeHJlZgowIDQKMDAwMDAwMDAwMCA2NTUzNSBmIAowMDAwMDAwMDA5IDAwMDAwIG4gCjAwMDAwMDAwNTggMDAwMDAgbiAKMDAwMDAwMDExNSAwMDAwMCBuIAp0cmFpbGVyCjw8IC9TaXplIDQgL1Jvb3QgMSAwIFIgPj4Kc3RhcnR4cmVmCjE4NgolJUVPRgo=
FILES

export MONO_IOMAP=all
setsid fastcgi-mono-server4 /applications=/:$SRC /socket=tcp:127.0.0.1:9000 > $RUN/fastcgi.log 2>&1 < /dev/null &
echo $! > $RUN/fastcgi.pid

cat > $RUN/nginx.conf <<CONF
worker_processes 1;
pid $RUN/nginx.pid;
error_log $RUN/nginx-error.log;
events { worker_connections 256; }
http {
    include /etc/nginx/mime.types;
    access_log off;
    client_max_body_size 100m;
    server {
        listen 127.0.0.1:8080;
        root $SRC;
        location ~ ^/(Content|Scripts|Files)/ { }
        location / {
            fastcgi_pass 127.0.0.1:9000;
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
        }
    }
}
CONF
if ours nginx nginx; then
    nginx -c $RUN/nginx.conf -s reload
else
    nginx -c $RUN/nginx.conf
fi

# Mono compiles on the first request
for i in $(seq 1 60); do
    if curl -sf -o /dev/null -m 30 http://127.0.0.1:8080/Home/About; then
        echo "PridaVik is served at http://127.0.0.1:8080/"
        exit 0
    fi
    sleep 3
done
echo "the site did not answer; see $RUN/fastcgi.log" >&2
exit 1
