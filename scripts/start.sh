#!/usr/bin/env bash
# Installs what is missing, builds the site, creates the database and starts the site at
# http://127.0.0.1:8080/ with the stand-ins of stubs/ at http://127.0.0.1:8090/ (their SMS messages
# show here). Ctrl+C stops them all.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
src=$root/src

if ! dpkg -s mono-complete mono-fastcgi-server4 nginx postgresql >/dev/null 2>&1; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete mono-fastcgi-server4 nginx postgresql
fi
[ -d "$src/node_modules/sweetalert" ] || npm install --prefix "$src" --no-audit --no-fund
dotnet build "$src/ValraVik.csproj" -nologo -v quiet
mkdir -p "$src/FileUpload"

service postgresql start
sql() { runuser -u postgres -- psql -v ON_ERROR_STOP=1 -tAc "$1"; }
[ "$(sql "select 1 from pg_roles where rolname = 'valravik'")" = 1 ] || sql "create role valravik login password 'valravik'"
if [ "$(sql "select 1 from pg_database where datname = 'valravik'")" != 1 ]; then
    sql "create database valravik owner valravik"
    PGPASSWORD=valravik psql -h 127.0.0.1 -U valravik -d valravik -v ON_ERROR_STOP=1 -q -f "$src/App_Data/ValraVik.sql"
fi

cat > /tmp/valravik-nginx.conf <<CONF
daemon off;
pid /tmp/valravik-nginx.pid;
error_log /tmp/valravik-nginx-error.log;
events {}
http {
    client_body_temp_path /tmp/valravik-nginx-body;
    fastcgi_temp_path /tmp/valravik-nginx-fastcgi;
    access_log off;
    client_max_body_size 10m;
    server {
        listen 127.0.0.1:8080;
        root $src;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_pass 127.0.0.1:9000;
        }
    }
}
CONF
trap 'kill $(jobs -p) 2>/dev/null' EXIT
python3 -u "$root/stubs/services.py" &
fastcgi-mono-server4 /applications=/:"$src"/ /socket=tcp:127.0.0.1:9000 &
nginx -c /tmp/valravik-nginx.conf &
echo "ValraVik: http://127.0.0.1:8080/"
wait
