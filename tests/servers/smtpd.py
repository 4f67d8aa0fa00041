# SMTP test server on 127.0.0.1 (aiosmtpd): every message it accepts is put into the Maildir of each
# recipient whose local part is an account (MAILROOT/ACCOUNT/Maildir), or else of the first account;
# dovecot serves them by POP3/IMAP. AUTH PLAIN/LOGIN is offered without TLS and accepts only the
# accounts given; sending without AUTH is accepted too.
# Usage: /usr/bin/python3 smtpd.py PORT MAILROOT USER:PASSWORD...
import mailbox
import os
import signal
import sys

from aiosmtpd.controller import Controller
from aiosmtpd.smtp import AuthResult, LoginPassword

port, root = int(sys.argv[1]), sys.argv[2]
accounts = dict(a.encode().split(b':', 1) for a in sys.argv[3:])
first = sys.argv[3].split(':', 1)[0]


class MaildirHandler:
    async def handle_DATA(self, server, session, envelope):
        users = {r.split('@')[0] for r in envelope.rcpt_tos} & {a.decode() for a in accounts} or {first}
        for user in users:
            mailbox.Maildir(os.path.join(root, user, 'Maildir'), create=True).add(envelope.original_content)
        return '250 OK'


def authenticate(server, session, envelope, mechanism, data):
    ok = isinstance(data, LoginPassword) and accounts.get(data.login) == data.password
    return AuthResult(success=ok, handled=False)


controller = Controller(MaildirHandler(), hostname='127.0.0.1', port=port,
                        authenticator=authenticate, auth_require_tls=False)
controller.start()
signal.sigwait({signal.SIGTERM, signal.SIGINT})
controller.stop()
