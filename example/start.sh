#!/usr/bin/env bash
# Builds the example host and the plugin, deploys them to example/site/, gives the site a fresh
# PostgreSQL database and serves it with fastcgi-mono-server4 behind nginx on 127.0.0.1:$PORT.
# Runs in the foreground; Ctrl-C (or SIGTERM to this script) stops both servers.
# Settings: PORT (8080), FASTCGI_PORT (PORT+1000), DB_NAME (nop_example), BUILD_LOCK (a file to
# flock around the build, for machines where other builds run at the same time).
set -euo pipefail
cd "$(dirname "$0")/.."
root=$(pwd)
port=${PORT:-8080}
fcgi_port=${FASTCGI_PORT:-$((port + 1000))}
db=${DB_NAME:-nop_example}
site=$root/example/site
plugin=$site/Plugins/Misc.CopyProductAttribute

echo "== build"
${BUILD_LOCK:+flock "$BUILD_LOCK"} dotnet build example/Example.csproj -nologo -v q

echo "== deploy to $site"
rm -rf "$site/bin" "$site/Views" "$site/Plugins"
mkdir -p "$site/bin" "$site/App_Data" "$plugin"
cp example/bin/Debug/net48/*.dll "$site/bin/"
cp example/Global.asax example/Web.config "$site/"
cp -r example/Views "$site/Views"
cp src/Description.txt "$plugin/"
cp -r src/Views "$plugin/Views"

echo "== database $db"
pg_ctlcluster 15 main status >/dev/null 2>&1 || pg_ctlcluster 15 main start
as_postgres() { if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else sudo -u postgres "$@"; fi; }
if ! PGPASSWORD=nop psql -h localhost -U nop -d postgres -tAc 'SELECT 1' >/dev/null 2>&1; then
    as_postgres psql -qc "CREATE ROLE nop LOGIN CREATEDB PASSWORD 'nop'"
fi
PGPASSWORD=nop psql -h localhost -U nop -d postgres -qc "DROP DATABASE IF EXISTS $db WITH (FORCE)"
PGPASSWORD=nop psql -h localhost -U nop -d postgres -qc "CREATE DATABASE $db"
printf 'DataProvider: postgresql\nDataConnectionString: Host=localhost;Port=5432;Database=%s;Username=nop;Password=nop\n' "$db" \
    > "$site/App_Data/Settings.txt"
: > "$site/App_Data/InstalledPlugins.txt"

echo "== servers"
run=$(mktemp -d "${TMPDIR:-/tmp}/copyproductattribute-example.XXXXXX")
mkdir -p "$run/temp"
cat > "$run/nginx.conf" <<EOF
$([ "$(id -u)" = 0 ] && echo "user root;")
worker_processes 1;
daemon off;
pid $run/nginx.pid;
error_log $run/nginx-error.log;
events { worker_connections 64; }
http {
    access_log off;
    client_body_temp_path $run/temp/body;
    fastcgi_temp_path $run/temp/fastcgi;
    proxy_temp_path $run/temp/proxy;
    uwsgi_temp_path $run/temp/uwsgi;
    scgi_temp_path $run/temp/scgi;
    server {
        listen 127.0.0.1:$port;
        root $site;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_param PATH_INFO "";
            fastcgi_pass 127.0.0.1:$fcgi_port;
        }
    }
}
EOF

export MONO_IOMAP=all
fastcgi-mono-server4 /applications=/:"$site"/ /socket=tcp:127.0.0.1:"$fcgi_port" \
    /logfile="$run/fastcgi.log" /loglevels=Standard > "$run/mono.log" 2>&1 &
mono_pid=$!
nginx -e "$run/nginx-error.log" -p "$run" -c "$run/nginx.conf" &
nginx_pid=$!
stop() {
    trap - EXIT INT TERM
    kill "$nginx_pid" "$mono_pid" 2>/dev/null || true
    wait 2>/dev/null || true
}
trap stop EXIT INT TERM

# The first request starts the application (engine, routes, catalog) and compiles the views.
url="http://127.0.0.1:$port/"
for _ in $(seq 1 60); do
    code=$(curl -s -o /dev/null -w '%{http_code}' "$url" || true)
    [ "$code" = 200 ] && break
    sleep 1
done
echo "Serving $url  (logs: $run; Ctrl-C stops)"
wait -n "$mono_pid" "$nginx_pid" || true
