#!/usr/bin/env python3
# Stand-in for GitHub's OAuth endpoints and its REST user endpoint (github.com/login/oauth/... and
# api.github.com/user, the program's GitHub:OAuthBaseUrl and GitHub:ApiBaseUrl), which this machine
# cannot reach. One OAuth app is registered at start (--client-id, --client-secret; they must equal
# the program's GitHub:ClientId and GitHub:ClientSecret). The person signing in is named by
# ?login= on the authorize page.
#   GET  /login/oauth/authorize?client_id=&redirect_uri=&state=&scope=&login=NAME
#        302 to redirect_uri?code=CODE&state=STATE (a one-time code, valid 10 minutes)
#   POST /login/oauth/access_token   JSON or form: client_id, client_secret, code[, redirect_uri]
#        {"access_token", "token_type": "bearer", "scope"} or GitHub's {"error": ...} answers
#   GET  /user   (also /api/v3/user)  Authorization: Bearer|token TOKEN
#        the signed-in account; X-OAuth-Scopes carries the granted scopes
# Tokens and codes are random and kept in memory (with --state FILE, tokens survive restarts).
# Run: python3 stubs/web-hosts/github_host.py --port 5092 --client-id ID --client-secret SECRET
import argparse
import json
import os
import secrets
import time
import urllib.parse
import zlib
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

parser = argparse.ArgumentParser()
parser.add_argument("--host", default="127.0.0.1")
parser.add_argument("--port", type=int, default=5092)
parser.add_argument("--client-id", required=True)
parser.add_argument("--client-secret", required=True)
parser.add_argument("--state")
options = parser.parse_args()

codes = {}
tokens = json.load(open(options.state)) if options.state and os.path.exists(options.state) else {}


def save_tokens():
    if options.state:
        with open(options.state, "w", encoding="utf-8") as handle:
            json.dump(tokens, handle)


class Handler(BaseHTTPRequestHandler):
    def send_json(self, status, body, headers=()):
        data = json.dumps(body).encode()
        self.send_response(status)
        self.send_header("Content-Type", "application/json; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        for name, value in headers:
            self.send_header(name, value)
        self.end_headers()
        self.wfile.write(data)

    def do_GET(self):
        url = urllib.parse.urlsplit(self.path)
        query = {key: values[0] for key, values in urllib.parse.parse_qs(url.query).items()}
        if url.path == "/login/oauth/authorize":
            if query.get("client_id") != options.client_id or not query.get("redirect_uri"):
                return self.send_json(400, {"error": "invalid_request"})
            if not query.get("login"):
                return self.send_json(400, {"error": "login_required", "error_description": "name the account with ?login="})
            code = secrets.token_hex(10)
            codes[code] = {"login": query["login"], "scope": query.get("scope", ""),
                           "redirect_uri": query["redirect_uri"], "expires": time.time() + 600}
            target = query["redirect_uri"] + ("&" if "?" in query["redirect_uri"] else "?") + urllib.parse.urlencode(
                {"code": code, "state": query.get("state", "")})
            self.send_response(302)
            self.send_header("Location", target)
            self.send_header("Content-Length", "0")
            return self.end_headers()
        if url.path in ("/user", "/api/v3/user"):
            parts = self.headers.get("Authorization", "").split()
            grant = tokens.get(parts[1]) if len(parts) == 2 and parts[0].lower() in ("bearer", "token") else None
            if grant is None:
                return self.send_json(401, {"message": "Bad credentials", "status": "401"})
            login = grant["login"]
            base = f"http://{self.headers.get('Host', f'{options.host}:{options.port}')}"
            return self.send_json(200, {
                "login": login, "id": zlib.crc32(login.encode()), "type": "User", "name": login,
                "email": None, "avatar_url": f"{base}/avatars/{urllib.parse.quote(login)}",
                "html_url": f"{base}/{urllib.parse.quote(login)}"}, [("X-OAuth-Scopes", grant["scope"])])
        return self.send_json(404, {"message": "Not Found"})

    def do_POST(self):
        url = urllib.parse.urlsplit(self.path)
        if url.path != "/login/oauth/access_token":
            return self.send_json(404, {"message": "Not Found"})
        raw = self.rfile.read(int(self.headers.get("Content-Length") or 0)).decode()
        if self.headers.get("Content-Type", "").startswith("application/json"):
            body = json.loads(raw or "{}")
        else:
            body = {key: values[0] for key, values in urllib.parse.parse_qs(raw).items()}
        if body.get("client_id") != options.client_id or body.get("client_secret") != options.client_secret:
            return self.send_json(200, {"error": "incorrect_client_credentials",
                                        "error_description": "The client_id and/or client_secret passed are incorrect."})
        grant = codes.pop(body.get("code") or "", None)
        if grant is None or grant["expires"] < time.time() or (
                body.get("redirect_uri") and body["redirect_uri"] != grant["redirect_uri"]):
            return self.send_json(200, {"error": "bad_verification_code",
                                        "error_description": "The code passed is incorrect or expired."})
        token = "gho_" + secrets.token_hex(18)
        tokens[token] = {"login": grant["login"], "scope": grant["scope"]}
        save_tokens()
        return self.send_json(200, {"access_token": token, "token_type": "bearer", "scope": grant["scope"]})


print(f"GitHub stand-in listening on http://{options.host}:{options.port}", flush=True)
ThreadingHTTPServer((options.host, options.port), Handler).serve_forever()
