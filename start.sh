#!/usr/bin/env bash
# Starts the portal and the local servers it talks to, in the foreground; Ctrl-C (or the end of
# this script) stops them all. Build first with ./test.sh (or dotnet build).
# Site: http://127.0.0.1:8080/Default.aspx
set -euo pipefail
cd "$(dirname "$0")"
top=$(pwd)
run="$top/run"
mkdir -p "$run/db" "$run/sap" "$run/nginx" "$run/ftp" "$run/mail" "$run/smtp"

pids=()
stop() {
    for p in "${pids[@]}"; do kill "$p" 2>/dev/null || true; done
    wait 2>/dev/null || true
}
trap stop EXIT INT TERM

# SQL Server stand-in (TDS on 127.0.0.1:1433, SQLite files in run/db)
dotnet stubs/SqlServer/bin/SqlServer.dll --data "$run/db" --schema "$top/db/schema.sql" &
pids+=($!)

# FTP stand-in for files.example (pyftpdlib on 127.0.0.1:2121, root run/ftp)
/usr/bin/python3 stubs/ftp/ftp_server.py "$run/ftp" 2121 > "$run/ftp.log" 2>&1 &
pids+=($!)

# SMTP stand-in (aiosmtpd on 127.0.0.1:25 plain and 127.0.0.1:587 STARTTLS, mails in run/mail).
# The site's Mono (BTLS) checks the STARTTLS certificate against its user store
# (~/.config/.mono/new-certs), which cert-sync --user sets to exactly this certificate: the first
# run adds it, the second drops the previous ones (Mono 6.8's cert-sync removes only when it adds
# nothing). The name 127.0.0.1 must be a DNS entry too (BTLS matches host names only against DNS
# entries); the subject is unique per certificate (cert-sync loses a new certificate whose subject
# equals the old one's).
if [ ! -f "$run/smtp/cert.pem" ]; then
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 \
        -subj "/CN=127.0.0.1/O=edicenter SMTP stand-in/OU=$(date +%Y%m%d%H%M%S%N)" \
        -addext "subjectAltName=IP:127.0.0.1,DNS:127.0.0.1,DNS:localhost" \
        -keyout "$run/smtp/key.pem" -out "$run/smtp/cert.pem" 2>/dev/null
fi
cert-sync --quiet --user "$run/smtp/cert.pem"
cert-sync --quiet --user "$run/smtp/cert.pem"
/usr/bin/python3 stubs/smtp/smtp_server.py "$run/mail" "$run/smtp/cert.pem" "$run/smtp/key.pem" 25 587 \
    > "$run/smtp.log" 2>&1 &
pids+=($!)

# The site: fastcgi-mono-server4 on src/, nginx in front on 127.0.0.1:8080
fastcgi-mono-server4 /applications=/:"$top/src" /socket=tcp:127.0.0.1:9000 /printlog=False \
    > "$run/fastcgi.log" 2>&1 &
pids+=($!)

cat > "$run/nginx/nginx.conf" <<CONF
daemon off;
pid $run/nginx/nginx.pid;
error_log $run/nginx/error.log;
events {}
http {
    access_log $run/nginx/access.log;
    client_body_temp_path $run/nginx/body;
    fastcgi_temp_path $run/nginx/fastcgi;
    proxy_temp_path $run/nginx/proxy;
    uwsgi_temp_path $run/nginx/uwsgi;
    scgi_temp_path $run/nginx/scgi;
    client_max_body_size 50m;
    server {
        listen 127.0.0.1:8080;
        root $top/src;
        index Default.aspx;
        location / {
            fastcgi_pass 127.0.0.1:9000;
            include /etc/nginx/fastcgi_params;
            fastcgi_index Default.aspx;
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_param PATH_INFO "";
        }
    }
}
CONF
nginx -c "$run/nginx/nginx.conf" &
pids+=($!)

wait -n
