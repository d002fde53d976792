#!/usr/bin/env bash
# Builds the control into bin/ and serves this example with fastcgi-mono-server4 behind nginx,
# both on 127.0.0.1, until Ctrl+C. PORT (8080) is the page's port; FASTCGI_PORT (9000) joins the two.
set -e
cd "$(dirname "$0")"
PORT=${PORT:-8080}
FASTCGI_PORT=${FASTCGI_PORT:-9000}
dotnet build ../src/MultiTaskIndicator.csproj -o bin
mkdir -p run
cat > run/nginx.conf <<CONF
daemon off;
pid nginx.pid;
events {}
http {
   access_log off;
   client_body_temp_path tmp;
   fastcgi_temp_path tmp;
   server {
      listen 127.0.0.1:$PORT;
      location / {
         include /etc/nginx/fastcgi_params;
         fastcgi_index Default.aspx;
         fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
         fastcgi_param PATH_INFO "";
         fastcgi_pass 127.0.0.1:$FASTCGI_PORT;
      }
   }
}
CONF
trap 'kill $(jobs -p) 2>/dev/null' EXIT
trap exit INT TERM
fastcgi-mono-server4 /applications=/:. /socket=tcp:127.0.0.1:$FASTCGI_PORT &
nginx -p run -c nginx.conf -e stderr &
echo "Serving http://127.0.0.1:$PORT/Default.aspx"
wait -n
