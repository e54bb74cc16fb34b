#!/usr/bin/env bash
# Installs what is missing, starts MariaDB and RabbitMQ, loads the schema, builds, and serves the page
# through fastcgi-mono-server4 and nginx on http://127.0.0.1:8080/ in the background. Safe to run again.
set -e
cd "$(dirname "$0")"
root=$PWD
missing=
for p in mono-complete mono-fastcgi-server4 nginx mariadb-server rabbitmq-server curl; do
    dpkg -s "$p" >/dev/null 2>&1 || missing="$missing $p"
done
if [ -n "$missing" ]; then
    apt-get update -q
    DEBIAN_FRONTEND=noninteractive apt-get install -y -q $missing
fi
service mariadb start
service rabbitmq-server start
mysql -e "CREATE DATABASE IF NOT EXISTS security;
    CREATE USER IF NOT EXISTS 'security'@'localhost' IDENTIFIED BY 'security';
    GRANT ALL ON security.* TO 'security'@'localhost';"
mysql security < src/App_Data/schema.sql
dotnet build src/Security.csproj
mkdir -p run
[ -f run/fastcgi.pid ] && kill "$(cat run/fastcgi.pid)" 2>/dev/null && sleep 1
setsid nohup fastcgi-mono-server4 /applications=/:"$root/src" /socket=tcp:127.0.0.1:9000 > run/fastcgi.log 2>&1 &
echo $! > run/fastcgi.pid
cat > run/nginx.conf <<CONF
pid $root/run/nginx.pid;
error_log $root/run/nginx-error.log;
events {}
http {
    access_log $root/run/nginx-access.log;
    server {
        listen 127.0.0.1:8080;
        root $root/src;
        location / {
            fastcgi_pass 127.0.0.1:9000;
            include /etc/nginx/fastcgi.conf;
        }
    }
}
CONF
[ -f run/nginx.pid ] && nginx -p "$root/run" -c "$root/run/nginx.conf" -s stop 2>/dev/null && sleep 1
nginx -p "$root/run" -c "$root/run/nginx.conf" -e "$root/run/nginx-error.log"
for i in $(seq 90); do
    curl -sf -o /dev/null http://127.0.0.1:8080/currentactivesessions.aspx && { echo "serving http://127.0.0.1:8080/currentactivesessions.aspx"; exit 0; }
    sleep 2
done
echo "the page did not answer; see run/fastcgi.log" >&2
exit 1
