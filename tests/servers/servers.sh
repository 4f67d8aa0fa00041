#!/bin/bash
# Starts (or with "stop", stops) the mail and FTP servers the transport tests and runs use, all on
# 127.0.0.1 with the accounts cylezo/cylezo (the owner's installation) and counterpart/counterpart (the
# counterpart's, see the README) and their data under /tmp/cylezo-servers:
#   SMTP 2525 (aiosmtpd, smtpd.py beside this file; delivers into the recipient account's Maildir)
#   POP3 1110 and IMAP 1143 (dovecot, plain-text login, no SSL)
#   FTP 2121 (pyftpdlib; cylezo only, its root is /tmp/cylezo-servers/ftp)
# Needs root and the Debian packages python3-aiosmtpd dovecot-pop3d dovecot-imapd python3-pyftpdlib;
# installs nothing. Running it again while the servers run changes nothing.
set -eu
HERE="$(cd "$(dirname "$0")" && pwd)"
DATA=/tmp/cylezo-servers
USER_NAME=cylezo
PASSWORD=cylezo
ACCOUNTS="cylezo counterpart"   # each with its name for password
PY=/usr/bin/python3   # Debian's Python modules load only in Debian's Python

running() { [ -f "$1" ] && kill -0 "$(cat "$1")" 2>/dev/null; }

stop() {
    for pid in "$DATA/smtpd.pid" "$DATA/ftpd.pid" "$DATA/dovecot/run/master.pid"; do
        if running "$pid"; then
            kill "$(cat "$pid")"
            for _ in $(seq 50); do running "$pid" || break; sleep 0.1; done
        fi
        rm -f "$pid"
    done
}

wait_port() {
    for _ in $(seq 50); do
        (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null && return 0
        sleep 0.2
    done
    echo "server on port $1 did not start" >&2
    return 1
}

start() {
    cd /   # a server keeps the directory it starts in; a checkout that is removed must not take it away
    for account in $ACCOUNTS; do mkdir -p "$DATA"/mail/$account/Maildir/{cur,new,tmp}; done
    mkdir -p "$DATA/ftp" "$DATA/dovecot"
    chown -R mail:mail "$DATA/mail"

    if ! running "$DATA/dovecot/run/master.pid"; then
        for account in $ACCOUNTS; do echo "$account:{PLAIN}$account"; done > "$DATA/dovecot/users"
        cat > "$DATA/dovecot/dovecot.conf" <<CONF
protocols = pop3 imap
listen = 127.0.0.1
base_dir = $DATA/dovecot/run
state_dir = $DATA/dovecot/state
log_path = $DATA/dovecot/dovecot.log
ssl = no
disable_plaintext_auth = no
auth_mechanisms = plain login
auth_failure_delay = 0
first_valid_uid = 8
mail_location = maildir:$DATA/mail/%u/Maildir
passdb {
  driver = passwd-file
  args = $DATA/dovecot/users
}
userdb {
  driver = static
  args = uid=mail gid=mail home=$DATA/mail/%u
}
service pop3-login {
  inet_listener pop3 {
    port = 1110
  }
  inet_listener pop3s {
    port = 0
  }
}
service imap-login {
  inet_listener imap {
    port = 1143
  }
  inet_listener imaps {
    port = 0
  }
}
CONF
        dovecot -c "$DATA/dovecot/dovecot.conf"
    fi

    if ! running "$DATA/smtpd.pid"; then
        setsid setpriv --reuid=mail --regid=mail --clear-groups "$PY" "$HERE/smtpd.py" 2525 "$DATA/mail" $(for account in $ACCOUNTS; do echo "$account:$account"; done) \
            >"$DATA/smtpd.log" 2>&1 < /dev/null &
        echo $! > "$DATA/smtpd.pid"
    fi

    if ! running "$DATA/ftpd.pid"; then
        setsid "$PY" -m pyftpdlib -i 127.0.0.1 -p 2121 -u "$USER_NAME" -P "$PASSWORD" -d "$DATA/ftp" -w \
            >"$DATA/ftpd.log" 2>&1 < /dev/null &
        echo $! > "$DATA/ftpd.pid"
    fi

    wait_port 2525 && wait_port 1110 && wait_port 1143 && wait_port 2121
}

case "${1:-start}" in
    start) start ;;
    stop) stop ;;
    *) echo "usage: $0 [start|stop]" >&2; exit 2 ;;
esac
