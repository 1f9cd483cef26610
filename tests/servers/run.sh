#!/usr/bin/env bash
# Starts the test servers on 127.0.0.1 (dovecot POP3/pop3s, aiosmtpd SMTP/STARTTLS, chrony NTP),
# runs the command given, then stops them. Test user: test / secret; Maildir under $MMP_DIR.
set -u
here=$(cd "$(dirname "$0")" && pwd)
export MMP_DIR=$(mktemp -d /tmp/mmp-test.XXXXXX)
chmod 755 "$MMP_DIR"
cd "$MMP_DIR" || exit 2
mkdir -p run state Maildir/new Maildir/cur Maildir/tmp
openssl req -x509 -newkey rsa:2048 -nodes -subj /CN=localhost -days 30 -keyout key.pem -out cert.pem 2>/dev/null
cp cert.pem /usr/local/share/ca-certificates/mailmakerpop3-test.crt
update-ca-certificates >/dev/null 2>&1
echo "test:{PLAIN}secret:65534:65534::$MMP_DIR::" > users
chown -R nobody:nogroup Maildir key.pem cert.pem
for f in dovecot.conf chrony.conf; do sed "s|@DIR@|$MMP_DIR|g" "$here/$f" > "$f"; done
dovecot -c "$MMP_DIR/dovecot.conf"
chronyd -x -f "$MMP_DIR/chrony.conf"
OPENSSL_CONF="$here/openssl.cnf" setpriv --reuid=nobody --regid=nogroup --clear-groups \
  /usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:10025 --tlscert cert.pem --tlskey key.pem --no-requiretls \
  -c aiosmtpd.handlers.Mailbox "$MMP_DIR/Maildir" > smtpd.log 2>&1 &
smtpd=$!
sleep 2
cd - >/dev/null
stop() {
  kill $smtpd
  kill "$(cat "$MMP_DIR/run/master.pid")" "$(cat "$MMP_DIR/chronyd.pid")"
  rm -f /usr/local/share/ca-certificates/mailmakerpop3-test.crt
  update-ca-certificates --fresh >/dev/null 2>&1
  sleep 1
  rm -rf "$MMP_DIR"
}
trap stop EXIT
"$@"
