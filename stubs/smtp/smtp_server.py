# Stand-in for the mail servers the code sends through (smtp.gmail.com:587 with STARTTLS; mail.example, mail.northwind.example, smtp-relay.mailhost.example, mail.contoso.example on 25), on Debian's aiosmtpd (python3-aiosmtpd).
# Usage: /usr/bin/python3 smtp_server.py <mail folder> <cert.pem> <key.pem> [plain port] [starttls port]
# Listens on 127.0.0.1: the plain port (default 25) takes mail without TLS and needs no AUTH (any
# is accepted if sent); the STARTTLS port (default 587) advertises STARTTLS, accepts TLS 1.0 (all
# Mono's SmtpClient offers) and then any AUTH LOGIN/PLAIN credentials. Every message is saved as
# one .eml file (the raw message, preceded by X-MailFrom/X-RcptTo lines with the envelope) in
# <mail folder>, named <timestamp>-<counter>.eml, written under a temporary name, then renamed.
# While the file smtp/refuse exists beside the mail folder (run/smtp/refuse for run/mail),
# every message is refused (554), as a mail server that is down or rejects the mail would.
import asyncio
import datetime
import itertools
import logging
import os
import ssl
import sys
import warnings

from aiosmtpd.smtp import SMTP, AuthResult

counter = itertools.count(1)
# aiosmtpd 1.4 itself sets the deprecated Session.login_data on every successful AUTH, and logs it.
logging.getLogger("mail.log").addFilter(lambda record: "login_data" not in record.getMessage())


class SaveHandler:
    def __init__(self, folder):
        self.folder = folder

    async def handle_DATA(self, server, session, envelope):
        if os.path.exists(os.path.join(os.path.dirname(os.path.abspath(self.folder)), "smtp", "refuse")):
            return "554 Transaction failed (refused by run/smtp/refuse)"
        stamp = datetime.datetime.now().strftime("%Y%m%d-%H%M%S-%f")
        name = "%s-%04d.eml" % (stamp, next(counter))
        head = "X-MailFrom: %s\r\nX-RcptTo: %s\r\n" % (envelope.mail_from, ", ".join(envelope.rcpt_tos))
        content = envelope.original_content or envelope.content
        tmp = os.path.join(self.folder, "." + name + ".tmp")
        with open(tmp, "wb") as f:
            f.write(head.encode("utf-8") + content)
        os.replace(tmp, os.path.join(self.folder, name))
        print("smtp saved %s from %s to %s" % (name, envelope.mail_from, envelope.rcpt_tos), flush=True)
        return "250 Message accepted for delivery"


def accept_any(server, session, envelope, mechanism, auth_data):
    return AuthResult(success=True)


def main():
    folder, cert, key = sys.argv[1], sys.argv[2], sys.argv[3]
    plain_port = int(sys.argv[4]) if len(sys.argv) > 4 else 25
    tls_port = int(sys.argv[5]) if len(sys.argv) > 5 else 587
    os.makedirs(folder, exist_ok=True)

    # TLS 1.0 with AES-CBC-SHA is all Mono's SmtpClient offers; OpenSSL 3 refuses it below
    # security level 0.
    context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    with warnings.catch_warnings():
        warnings.simplefilter("ignore", DeprecationWarning)
        context.minimum_version = ssl.TLSVersion.TLSv1
    context.set_ciphers("DEFAULT:@SECLEVEL=0")
    context.load_cert_chain(cert, key)

    handler = SaveHandler(folder)
    common = dict(hostname="localhost", data_size_limit=100 * 1024 * 1024, authenticator=accept_any)
    loop = asyncio.new_event_loop()
    asyncio.set_event_loop(loop)
    loop.run_until_complete(loop.create_server(
        lambda: SMTP(handler, auth_require_tls=False, **common), "127.0.0.1", plain_port))
    loop.run_until_complete(loop.create_server(
        lambda: SMTP(handler, tls_context=context, **common), "127.0.0.1", tls_port))
    print("smtp listening on 127.0.0.1:%d (plain) and 127.0.0.1:%d (STARTTLS)" % (plain_port, tls_port), flush=True)
    loop.run_forever()


if __name__ == "__main__":
    main()
