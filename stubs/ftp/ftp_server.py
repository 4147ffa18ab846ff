# Stand-in for the FTP server files.example, on Debian's pyftpdlib (python3-pyftpdlib).
# Usage: /usr/bin/python3 ftp_server.py <root folder> [port]   (listens on 127.0.0.1, default 2121)
# Users are the ones src/Function.cs names, passwords the ones src/Web.config sets; every user has <root> as home,
# with read/write permission. Passive ports 30000-30100 on 127.0.0.1.
import logging
import sys

from pyftpdlib.authorizers import DummyAuthorizer
from pyftpdlib.handlers import FTPHandler
from pyftpdlib.servers import FTPServer

USERS = {"root": "<ftp-password>"}
USERS.update({"p%d" % plant: "<ftp-password-%d>" % plant for plant in range(1001, 1007)})


class Handler(FTPHandler):
    # pyftpdlib refuses SIZE in ASCII mode, which FtpWebRequest's GetFileSize uses; answer it.
    def ftp_SIZE(self, path):
        current, self._current_type = self._current_type, "i"
        try:
            return FTPHandler.ftp_SIZE(self, path)
        finally:
            self._current_type = current


def main():
    root = sys.argv[1]
    port = int(sys.argv[2]) if len(sys.argv) > 2 else 2121
    authorizer = DummyAuthorizer()
    for user, password in USERS.items():
        authorizer.add_user(user, password, root, perm="elradfmwMT")
    handler = Handler
    handler.authorizer = authorizer
    handler.passive_ports = range(30000, 30101)
    logging.basicConfig(level=logging.INFO, format="%(asctime)s ftp %(message)s")
    server = FTPServer(("127.0.0.1", port), handler)
    server.serve_forever()


if __name__ == "__main__":
    main()
