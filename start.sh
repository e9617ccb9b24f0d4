#!/bin/bash
# Builds FitnessTime, creates its database when missing and serves it on http://127.0.0.1:$PORT
# (8080 by default) through the IIS stand-in in stubs/host, beside the mail stand-in on port 2525
# that prints each message it receives; Ctrl-C stops them.
set -e
cd "$(dirname "$0")"
PORT=${PORT:-8080}
dotnet build src -nologo -v q
[ -f src/App_Data/FitnessTime.db ] || sqlite3 src/App_Data/FitnessTime.db < src/App_Data/FitnessTime.sql
mkdir -p run/tmp
sed "s/HTTP_PORT/$PORT/; s/FASTCGI_PORT/$((PORT + 1000))/" stubs/host/nginx.conf > run/nginx.conf
trap 'kill $(jobs -p) 2>/dev/null' EXIT
fastcgi-mono-server4 /applications=/:"$PWD/src" /socket=tcp:127.0.0.1:$((PORT + 1000)) &
nginx -p run -c nginx.conf &
python3 -u -m smtpd -n -c DebuggingServer 127.0.0.1:2525 &
echo "FitnessTime: http://127.0.0.1:$PORT/"
wait
