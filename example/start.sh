#!/usr/bin/env bash
# Starts the example service: fastcgi-mono-server4 behind nginx, both on 127.0.0.1; Ctrl+C stops both.
set -e
cd "$(dirname "$0")"
PORT=${PORT:-8080}
FASTCGI_PORT=${FASTCGI_PORT:-9000}

if ! command -v mono >/dev/null || ! command -v fastcgi-mono-server4 >/dev/null || ! command -v nginx >/dev/null; then
	apt-get update && apt-get install -y mono-complete mono-fastcgi-server4 nginx-light
fi

dotnet build Example.csproj

run=$(mktemp -d)
cat > "$run/nginx.conf" <<CONF
daemon off;
pid $run/nginx.pid;
error_log stderr;
events {}
http {
	access_log off;
	client_body_temp_path $run;
	fastcgi_temp_path $run;
	server {
		listen 127.0.0.1:$PORT;
		location / {
			include /etc/nginx/fastcgi_params;
			fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
			fastcgi_param PATH_INFO "";
			fastcgi_pass 127.0.0.1:$FASTCGI_PORT;
		}
	}
}
CONF

trap 'kill $(jobs -p) 2>/dev/null; rm -rf "$run"' EXIT
trap exit INT TERM
fastcgi-mono-server4 /applications=/:"$PWD" /socket=tcp:127.0.0.1:$FASTCGI_PORT &
nginx -c "$run/nginx.conf" &
echo "http://127.0.0.1:$PORT/services/ExampleService?operation=jsdl"
wait
