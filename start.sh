#!/bin/sh
# Builds mBlog and serves it on http://127.0.0.1:<port>/ until stopped (Ctrl-C):
#   ./start.sh [port] [webroot]
# port defaults to 8080, webroot to mBlog.Web. The database App_Data/mBlog.db is
# created from App_Data/mBlog.sql where none exists yet. nginx answers on <port> and hands .aspx
# pages to fastcgi-mono-server4 on <port>+1.
set -e
cd "$(dirname "$0")"
PORT=${1:-8080}
ROOT=$(realpath "${2:-mBlog.Web}")
dotnet build mBlog.csproj -nologo -v q -o "$ROOT/bin"
[ -f "$ROOT/App_Data/mBlog.db" ] || sqlite3 "$ROOT/App_Data/mBlog.db" < "$ROOT/App_Data/mBlog.sql"

RUN=$(mktemp -d)
chmod 755 "$RUN"
cat > "$RUN/nginx.conf" <<CONF
daemon off;
user $(id -un) $(id -gn);
pid $RUN/nginx.pid;
error_log $RUN/error.log;
events {}
http {
  include /etc/nginx/mime.types;
  charset utf-8;
  access_log off;
  client_max_body_size 20m;
  client_body_temp_path $RUN/body;
  fastcgi_temp_path $RUN/fastcgi;
  proxy_temp_path $RUN/proxy;
  uwsgi_temp_path $RUN/uwsgi;
  scgi_temp_path $RUN/scgi;
  server {
    listen 127.0.0.1:$PORT;
    root $ROOT;
    index Index.html Index.aspx;
    location ~ ^/(bin|App_Data|Template|Include)/ { deny all; }
    location ~ \.(cs|config|sql)$ { deny all; }
    location ~ \.aspx$ {
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_pass 127.0.0.1:$((PORT + 1));
    }
  }
}
CONF

MONO_IOMAP=all fastcgi-mono-server4 --applications=/:"$ROOT" --socket=tcp:127.0.0.1:$((PORT + 1)) &
FCGI=$!
nginx -c "$RUN/nginx.conf" &
NGINX=$!
trap 'kill $NGINX $FCGI 2>/dev/null; rm -rf "$RUN"' EXIT INT TERM
echo "mBlog: http://127.0.0.1:$PORT/"
wait
