# Shared body of the stand-ins for the browser code editors that the VS Code server feature starts,
# which this machine does not have: "code-server" (the managed instances and the standalone
# editor) and "code serve-web" (the VS Code CLI). Each launcher calls run() with its own name.
# It takes the same options the program passes (--host, --port, --user-data-dir or
# --server-data-dir, --auth, --connection-token / --without-connection-token,
# --server-base-path, the positional folder) and serves on that address:
#   GET <base>/healthz          {"status": "alive", "lastHeartbeat": <unix ms of the last editor request>}
#   GET <base>/                 an HTML listing of the opened folder (?folder=PATH picks another)
#   GET <base>/files/<path>     a file of the opened folder, as text
#   POST <base>/login           password mode: form field "password" against $PASSWORD
# In token mode every page but /healthz needs ?tkn=TOKEN (then kept in a cookie); in password
# mode it needs the cookie that /login sets. Everything it answers comes from its input.
import hashlib
import html
import json
import os
import sys
import time
import urllib.parse
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

VERSION = "0.0.0 (stand-in)"


def parse(args):
    options = {"host": "127.0.0.1", "port": "8080", "auth": "none", "base": "/", "folder": None,
               "token": None, "data": None}
    names = {"--host": "host", "--port": "port", "--auth": "auth", "--server-base-path": "base",
             "--connection-token": "token", "--user-data-dir": "data", "--server-data-dir": "data"}
    index = 0
    while index < len(args):
        arg = args[index]
        if arg in names and index + 1 < len(args):
            options[names[arg]] = args[index + 1]
            index += 2
            continue
        if not arg.startswith("-"):
            options["folder"] = arg
        index += 1
    options["base"] = "/" + options["base"].strip("/")
    return options


def run(tool, args):
    if "--version" in args:
        print(f"{VERSION} {tool}")
        return 0
    if tool == "code":
        if not args or args[0] != "serve-web":
            print("code (stand-in): only 'code serve-web' is supported", file=sys.stderr)
            return 2
        args = args[1:]
    options = parse(args)
    password = os.environ.get("PASSWORD", "") if options["auth"] == "password" else ""
    secret_cookie = hashlib.sha256(password.encode()).hexdigest() if password else None
    state = {"heartbeat": int(time.time() * 1000)}
    if options["data"]:
        os.makedirs(options["data"], exist_ok=True)

    class Handler(BaseHTTPRequestHandler):
        def log_message(self, fmt, *values):
            sys.stderr.write(f"{tool}: {fmt % values}\n")

        def send(self, status, body, content_type="text/html; charset=utf-8", headers=()):
            data = body.encode() if isinstance(body, str) else body
            self.send_response(status)
            self.send_header("Content-Type", content_type)
            self.send_header("Content-Length", str(len(data)))
            for name, value in headers:
                self.send_header(name, value)
            self.end_headers()
            self.wfile.write(data)

        def cookies(self):
            pairs = (part.strip().split("=", 1) for part in self.headers.get("Cookie", "").split(";"))
            return {pair[0]: pair[1] for pair in pairs if len(pair) == 2}

        def route(self):
            url = urllib.parse.urlsplit(self.path)
            base = options["base"].rstrip("/")
            if base and not (url.path == base or url.path.startswith(base + "/")):
                return None, None
            return url.path[len(base):] or "/", urllib.parse.parse_qs(url.query)

        def authorised(self, query):
            if options["token"]:
                given = (query.get("tkn") or [self.cookies().get("vscode-tkn")])[0]
                return given == options["token"], [("Set-Cookie", f"vscode-tkn={options['token']}; HttpOnly")]
            if secret_cookie:
                return self.cookies().get("key") == secret_cookie, []
            return True, []

        def do_GET(self):
            path, query = self.route()
            if path is None:
                return self.send(404, "not found", "text/plain")
            if path == "/healthz":
                return self.send(200, json.dumps({"status": "alive", "lastHeartbeat": state["heartbeat"]}),
                                 "application/json")
            allowed, headers = self.authorised(query)
            if not allowed:
                return self.send(403 if options["token"] else 401, "forbidden", "text/plain")
            state["heartbeat"] = int(time.time() * 1000)
            folder = os.path.abspath((query.get("folder") or [options["folder"] or os.getcwd()])[0])
            if path.startswith("/files/"):
                target = os.path.abspath(os.path.join(folder, urllib.parse.unquote(path[len("/files/"):])))
                if not target.startswith(folder + os.sep) or not os.path.isfile(target):
                    return self.send(404, "not found", "text/plain", headers)
                with open(target, "rb") as handle:
                    return self.send(200, handle.read(), "text/plain; charset=utf-8", headers)
            if path != "/":
                return self.send(404, "not found", "text/plain", headers)
            entries = sorted(os.listdir(folder)) if os.path.isdir(folder) else []
            items = "".join(
                f'<li><a href="{html.escape(options["base"].rstrip("/"))}/files/{urllib.parse.quote(name)}">'
                f"{html.escape(name)}</a></li>" for name in entries if os.path.isfile(os.path.join(folder, name)))
            page = f"<html><body><h1>{html.escape(tool)}: {html.escape(folder)}</h1><ul>{items}</ul></body></html>"
            return self.send(200, page, headers=headers)

        def do_POST(self):
            path, _ = self.route()
            if path != "/login" or not secret_cookie:
                return self.send(404, "not found", "text/plain")
            length = int(self.headers.get("Content-Length") or 0)
            form = urllib.parse.parse_qs(self.rfile.read(length).decode())
            if (form.get("password") or [""])[0] != password:
                return self.send(401, "wrong password", "text/plain")
            return self.send(200, "ok", "text/plain", [("Set-Cookie", f"key={secret_cookie}; HttpOnly")])

    server = ThreadingHTTPServer((options["host"], int(options["port"])), Handler)
    print(f"{tool} (stand-in) listening on http://{options['host']}:{options['port']}{options['base']}", flush=True)
    try:
        server.serve_forever()
    except KeyboardInterrupt:
        pass
    return 0
