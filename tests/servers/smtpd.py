# SMTP test server on 127.0.0.1 (aiosmtpd): every message it accepts is put into the Maildir given,
# which dovecot serves by POP3/IMAP. AUTH PLAIN/LOGIN is offered without TLS and accepts only the
# user and password given; sending without AUTH is accepted too.
# Usage: /usr/bin/python3 smtpd.py PORT MAILDIR USER PASSWORD
import mailbox
import signal
import sys

from aiosmtpd.controller import Controller
from aiosmtpd.smtp import AuthResult, LoginPassword

port, maildir, user, password = int(sys.argv[1]), sys.argv[2], sys.argv[3].encode(), sys.argv[4].encode()


class MaildirHandler:
    async def handle_DATA(self, server, session, envelope):
        mailbox.Maildir(maildir, create=True).add(envelope.original_content)
        return '250 OK'


def authenticate(server, session, envelope, mechanism, data):
    ok = isinstance(data, LoginPassword) and data.login == user and data.password == password
    return AuthResult(success=ok, handled=False)


controller = Controller(MaildirHandler(), hostname='127.0.0.1', port=port,
                        authenticator=authenticate, auth_require_tls=False)
controller.start()
signal.sigwait({signal.SIGTERM, signal.SIGINT})
controller.stop()
