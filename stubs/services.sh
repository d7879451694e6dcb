# Local services for the images check, to be sourced: `. stubs/services.sh`.
# Starts Debian's MariaDB with schema.sql and a local user, and a stand-in for the mail server:
# aiosmtpd (Debian's python3-aiosmtpd) with STARTTLS on 127.0.0.1, keeping each mail in a Maildir.
# Exports the program's settings (NEWHUBS_DB, SMTP_HOST, SMTP_PORT, SSL_CERT_FILE) and MAILDIR.
root=$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)
run="$root/.run"
mkdir -p "$run"
dpkg -s mariadb-server python3-aiosmtpd openssl procps >/dev/null 2>&1 ||
  { apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y mariadb-server python3-aiosmtpd openssl procps; } >"$run/apt.log" 2>&1
service mariadb start >/dev/null
mysql <"$root/schema.sql"
mysql -e "CREATE USER IF NOT EXISTS 'veldarix'@'127.0.0.1' IDENTIFIED BY 'veldarix'; GRANT ALL ON newhubs.* TO 'veldarix'@'127.0.0.1';"
export NEWHUBS_DB="server=127.0.0.1;uid=veldarix;password=veldarix;database=newhubs;Pooling=false;Allow Zero Datetime=true"
export SMTP_HOST=127.0.0.1 SMTP_PORT=2525 SSL_CERT_FILE="$run/cert.pem" MAILDIR="$run/Maildir"
# A stand-in that another checkout started on the port is stopped, so the mail lands in this checkout's Maildir.
if ! pgrep -f "Mailbox $MAILDIR\$" >/dev/null; then
  pkill -f "aiosmtpd -n -l 127.0.0.1:$SMTP_PORT " &&
    for i in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/$SMTP_PORT) 2>/dev/null || break; sleep 0.2; done
  rm -rf "$MAILDIR"
  openssl req -x509 -newkey rsa:2048 -nodes -days 30 -keyout "$run/key.pem" -out "$SSL_CERT_FILE" \
    -subj /CN=localhost -addext subjectAltName=DNS:localhost,IP:127.0.0.1 2>/dev/null
  nohup /usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:$SMTP_PORT --tlscert "$SSL_CERT_FILE" --tlskey "$run/key.pem" \
    -c aiosmtpd.handlers.Mailbox "$MAILDIR" >"$run/smtp.log" 2>&1 </dev/null &
  for i in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/$SMTP_PORT) 2>/dev/null && break; sleep 0.2; done
fi
