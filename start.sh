#!/bin/bash
# Starts the site at http://127.0.0.1:PORT/ (default 8080) with fastcgi-mono-server4 behind nginx,
# serving SITE (default src/, built with `dotnet build src`). Creates SITE/App_Data/LanleRia.db from
# App_Data/schema.sql when it is missing. Runs until stopped (Ctrl+C or kill).
# Usage: bash start.sh [PORT] [SITE]
set -e
PORT=${1:-8080}
SITE=$(cd "${2:-$(dirname "$0")/src}" && pwd)
RUN=$SITE/App_Data/run
mkdir -p "$RUN" "$SITE/App_Data/Mail" "$SITE/App_Data/Uploads/CarrierRegistrations"
[ -f "$SITE/App_Data/LanleRia.db" ] || sqlite3 "$SITE/App_Data/LanleRia.db" < "$SITE/App_Data/schema.sql"
cat > "$RUN/nginx.conf" <<CONF
daemon off;
pid $RUN/nginx.pid;
error_log $RUN/nginx-error.log;
events {}
http {
    access_log off;
    client_max_body_size 20m;
    client_body_temp_path $RUN;
    fastcgi_temp_path $RUN;
    server {
        listen 127.0.0.1:$PORT;
        location / {
            root $SITE;
            fastcgi_pass 127.0.0.1:$((PORT + 1000));
            include /etc/nginx/fastcgi_params;
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_param PATH_INFO "";
        }
    }
}
CONF
cd "$SITE"
MONO_IOMAP=all fastcgi-mono-server4 /applications=/:"$SITE" /socket=tcp:127.0.0.1:$((PORT + 1000)) > "$RUN/fastcgi.log" 2>&1 &
FASTCGI=$!
nginx -c "$RUN/nginx.conf" &
NGINX=$!
trap 'kill $FASTCGI $NGINX 2>/dev/null; wait' EXIT INT TERM
echo "Serving $SITE at http://127.0.0.1:$PORT/"
wait
