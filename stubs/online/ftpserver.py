#!/usr/bin/python3
# Stand-in (stubs/online): the FTP server the practice's images are sent to (UrlManager's
# serverFTPImage), Debian's pyftpdlib (package python3-pyftpdlib) serving one folder with write
# access. The code logs in as "Anonymous" with an empty password; pyftpdlib's own anonymous account
# is spelled "anonymous", so that login is added as a user of its own.
#   python3 ftpserver.py <address> <port> <folder>
import sys

from pyftpdlib.authorizers import DummyAuthorizer
from pyftpdlib.handlers import FTPHandler
from pyftpdlib.servers import FTPServer

host, port, folder = sys.argv[1], int(sys.argv[2]), sys.argv[3]
authorizer = DummyAuthorizer()
authorizer.add_user("Anonymous", "", folder, perm="elradfmw")
authorizer.add_anonymous(folder, perm="elradfmw")
FTPHandler.authorizer = authorizer
FTPServer((host, port), FTPHandler).serve_forever()
