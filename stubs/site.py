#!/usr/bin/env python3
# Stand-in for the vendor site https://it.ocrvendor.example/, not that site: an HTTPS server on
# 127.0.0.1:443 that answers POST /user/pcapp/errlogtxt.php with 200 and prints one line for each
# such request, with the path and the body as received; anything else gets 404.
# stubs/start.sh makes its certificate in stubs/site/ and points the name at this machine.
import http.server, os, ssl

class Site(http.server.BaseHTTPRequestHandler):
    def do_GET(self):
        self.send_error(404)

    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        if self.path != "/user/pcapp/errlogtxt.php":
            return self.do_GET()
        print(self.path, body.decode("utf-8", "replace"), flush=True)
        self.send_response(200)
        self.end_headers()

    def log_message(self, *args):
        pass

folder = os.path.join(os.path.dirname(os.path.abspath(__file__)), "site")
server = http.server.ThreadingHTTPServer(("127.0.0.1", 443), Site)
context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
context.load_cert_chain(folder + "/site.crt", folder + "/site.key")
server.socket = context.wrap_socket(server.socket, server_side=True)
server.serve_forever()
