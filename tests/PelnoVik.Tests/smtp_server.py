# Test mail server: aiosmtpd with STARTTLS and one login, storing mail in a maildir.
# Mono's TLS client offers only signature algorithms that OpenSSL's default level refuses.
import ssl, sys, time
from aiosmtpd.controller import Controller
from aiosmtpd.handlers import Mailbox
from aiosmtpd.smtp import AuthResult

port, cert, key, mailbox, login, password = sys.argv[1:7]


def authenticator(server, session, envelope, mechanism, auth_data):
    return AuthResult(success=auth_data.login.decode() == login and auth_data.password.decode() == password)


context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
context.load_cert_chain(cert, key)
context.set_ciphers("DEFAULT:@SECLEVEL=0")
Controller(Mailbox(mailbox), hostname="127.0.0.1", port=int(port), tls_context=context,
           authenticator=authenticator, auth_require_tls=True).start()
while True:
    time.sleep(60)
