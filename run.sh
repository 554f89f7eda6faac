#!/usr/bin/env bash
# Builds the page and the SQL Server stand-in, creates the sample database when it is absent and
# serves the page on 127.0.0.1:$PORT (default 8080): Mono's FastCGI server behind nginx. Ctrl-C stops both.
set -e
cd "$(dirname "$0")"
PORT=${PORT:-8080}
site=$PWD/src
dotnet build -nologo -v q src
dotnet build -nologo -v q stubs
db=src/App_Data/sysDataTransfer.db
if [ ! -f $db ]; then
    mkdir -p src/App_Data
    cat src/sysDataTransfer.sql stubs/sample.sql | sqlite3 $db
fi
run=$(mktemp -d)
cat > $run/nginx.conf <<CONF
daemon off;
pid $run/nginx.pid;
error_log $run/error.log;
events {}
http {
    access_log $run/access.log;
    server {
        listen 127.0.0.1:$PORT;
        root $site;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_pass 127.0.0.1:$((PORT + 1));
        }
    }
}
CONF
fastcgi-mono-server4 /applications=/:$site /socket=tcp:127.0.0.1:$((PORT + 1)) & mono=$!
nginx -e $run/error.log -c $run/nginx.conf & web=$!
trap 'kill $mono $web; wait; rm -rf $run' EXIT
trap exit INT TERM
echo "http://127.0.0.1:$PORT/sysDataTransfer.aspx"
wait
