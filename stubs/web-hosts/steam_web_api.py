#!/usr/bin/env python3
# Stand-in for the Steam Web API (ISteamUserStats), which the achievement sync calls and this
# machine cannot reach. It answers from the folder it is given (--root):
#   keys.txt                 the accepted Web API keys, one a line (any other key gets 403)
#   <appid>/schema.txt       the app's achievements, one a line: API name[<TAB>display name]
#   <appid>/<steamid>.txt    the player's unlocked achievements, one a line: API name<TAB>unix time
# Calls (key, steamid, appid as query or form fields, as Steam takes them):
#   GET  /ISteamUserStats/GetPlayerAchievements/v1/   {"playerstats": {steamID, gameName,
#        achievements: [{apiname, achieved 0|1, unlocktime}], success}}
#   GET  /ISteamUserStats/GetSchemaForGame/v2/        {"game": {gameName, availableGameStats:
#        {achievements: [{name, displayName}]}}}
#   POST /ISteamUserStats/SetUserStatsForGame/v1/     count, name[i], value[i]: a value of 1
#        unlocks name[i] for the player (written to <appid>/<steamid>.txt), 0 clears it
# Run: python3 stubs/web-hosts/steam_web_api.py --port 5093 --root FOLDER
import argparse
import json
import os
import re
import time
import urllib.parse
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

parser = argparse.ArgumentParser()
parser.add_argument("--host", default="127.0.0.1")
parser.add_argument("--port", type=int, default=5093)
parser.add_argument("--root", required=True)
options = parser.parse_args()
root = os.path.abspath(options.root)


def read_lines(path):
    if not os.path.isfile(path):
        return None
    return [line.rstrip("\n").split("\t") for line in open(path, encoding="utf-8") if line.strip()]


class Handler(BaseHTTPRequestHandler):
    def send_json(self, status, body):
        data = json.dumps(body).encode()
        self.send_response(status)
        self.send_header("Content-Type", "application/json; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def handle_call(self, fields):
        method = urllib.parse.urlsplit(self.path).path.rstrip("/")
        keys = [line[0] for line in read_lines(os.path.join(root, "keys.txt")) or []]
        if fields.get("key") not in keys:
            return self.send_json(403, {"error": "Forbidden: invalid key"})
        appid = fields.get("appid", "")
        schema = read_lines(os.path.join(root, appid, "schema.txt")) if re.fullmatch(r"\d+", appid) else None
        if schema is None:
            return self.send_json(400, {"playerstats": {"error": "Requested app has no stats", "success": False}})
        game_name = f"App {appid}"
        if method.endswith("GetSchemaForGame/v2"):
            achievements = [{"name": row[0], "displayName": row[1] if len(row) > 1 else row[0]} for row in schema]
            return self.send_json(200, {"game": {"gameName": game_name, "availableGameStats": {"achievements": achievements}}})
        steamid = fields.get("steamid", "")
        if not re.fullmatch(r"\d+", steamid):
            return self.send_json(400, {"playerstats": {"error": "Invalid SteamID", "success": False}})
        player_path = os.path.join(root, appid, f"{steamid}.txt")
        unlocked = {row[0]: int(row[1]) if len(row) > 1 else 0 for row in read_lines(player_path) or []}
        if method.endswith("SetUserStatsForGame/v1"):
            for index in range(int(fields.get("count", "0"))):
                name, value = fields.get(f"name[{index}]"), fields.get(f"value[{index}]", "0")
                if name in {row[0] for row in schema}:
                    if value == "1":
                        unlocked.setdefault(name, int(time.time()))
                    else:
                        unlocked.pop(name, None)
            with open(player_path, "w", encoding="utf-8") as handle:
                handle.writelines(f"{name}\t{stamp}\n" for name, stamp in unlocked.items())
            return self.send_json(200, {"result": {"result": 1}})
        if method.endswith("GetPlayerAchievements/v1") or method.endswith("GetPlayerAchievements/v0001"):
            achievements = [{"apiname": row[0], "achieved": int(row[0] in unlocked), "unlocktime": unlocked.get(row[0], 0)}
                            for row in schema]
            return self.send_json(200, {"playerstats": {"steamID": steamid, "gameName": game_name,
                                                        "achievements": achievements, "success": True}})
        return self.send_json(404, {"error": "Not Found"})

    def do_GET(self):
        query = urllib.parse.parse_qs(urllib.parse.urlsplit(self.path).query)
        self.handle_call({key: values[0] for key, values in query.items()})

    def do_POST(self):
        raw = self.rfile.read(int(self.headers.get("Content-Length") or 0)).decode()
        self.handle_call({key: values[0] for key, values in urllib.parse.parse_qs(raw).items()})


print(f"Steam Web API stand-in serving {root} on http://{options.host}:{options.port}", flush=True)
ThreadingHTTPServer((options.host, options.port), Handler).serve_forever()
