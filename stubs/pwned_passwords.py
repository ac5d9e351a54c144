#!/usr/bin/env python3
"""Stand-in for the Pwned Passwords range service, for tests and the example on this machine.

python3 stubs/pwned_passwords.py [PORT]   serves on 127.0.0.1 (default port 8099).
GET /range/XXXXX (five hex digits) answers one line SUFFIX:COUNT for each password in
pwned_passwords.txt whose upper-case SHA-1 hex starts with that prefix; any other path is a 404.
The data file holds one password a line; a password listed twice counts 2.
"""
import collections
import hashlib
import os
import re
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer

DATA = os.path.join(os.path.dirname(os.path.abspath(__file__)), "pwned_passwords.txt")

with open(DATA, encoding="utf-8") as f:
    COUNTS = collections.Counter(
        hashlib.sha1(line.rstrip("\n").encode("utf-8")).hexdigest().upper() for line in f if line.strip())


class RangeHandler(BaseHTTPRequestHandler):
    def do_GET(self):
        match = re.fullmatch(r"/range/([0-9A-Fa-f]{5})", self.path)
        if not match:
            self.send_error(404)
            return
        prefix = match.group(1).upper()
        body = "".join(f"{h[5:]}:{n}\r\n" for h, n in sorted(COUNTS.items()) if h.startswith(prefix))
        data = body.encode("ascii")
        self.send_response(200)
        self.send_header("Content-Type", "text/plain")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def log_message(self, *args):
        pass


if __name__ == "__main__":
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 8099
    HTTPServer(("127.0.0.1", port), RangeHandler).serve_forever()
