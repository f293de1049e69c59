#!/usr/bin/env python3
# Stand-in for the TokenMonitor host hub, the machine-wide collector of agent token usage that the
# token monitor reads (frontend settings tokenMonitor.hostHubAddress and hostHubSecret), which
# this machine does not have. Devices report usage to it; the program reads the totals:
#   POST /api/usage   {"device", "client", "inputTokens", "outputTokens", "cacheReadTokens",
#                      "cacheWriteTokens", "costUsd"[, "at": ISO time]} - appended to --ledger
#   GET  /api/stats   {"periods": {"today", "month", "allTime"}, "devices": [...]}; each period
#                     holds totalTokens, costUsd, outputTokens, cacheReadTokens, cacheWriteTokens,
#                     clients {client: tokens}, clientCosts {client: cost}; periods are UTC days
# Both need the management secret (--secret) as the value of a request header (the program sends
# it as its management-key header); without it the answer is 401. The program only polls
# /api/stats over HTTP, so no SignalR transport is needed here.
# Run: python3 stubs/web-hosts/tokenmonitor_hub.py --port 5094 --secret SECRET --ledger FILE
import argparse
import datetime
import json
import os
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

parser = argparse.ArgumentParser()
parser.add_argument("--host", default="127.0.0.1")
parser.add_argument("--port", type=int, default=5094)
parser.add_argument("--secret", required=True)
parser.add_argument("--ledger", required=True)
options = parser.parse_args()
COUNTS = ("inputTokens", "outputTokens", "cacheReadTokens", "cacheWriteTokens")


def read_ledger():
    if not os.path.exists(options.ledger):
        return []
    return [json.loads(line) for line in open(options.ledger, encoding="utf-8") if line.strip()]


def period(records):
    result = {"totalTokens": 0, "costUsd": 0.0, "outputTokens": 0, "cacheReadTokens": 0, "cacheWriteTokens": 0,
              "capabilities": {"tokenComponents": True, "throughput": False}, "clients": {}, "clientCosts": {}}
    for record in records:
        tokens = sum(int(record.get(name, 0)) for name in COUNTS)
        cost = float(record.get("costUsd", 0))
        result["totalTokens"] += tokens
        result["costUsd"] = round(result["costUsd"] + cost, 6)
        for name in ("outputTokens", "cacheReadTokens", "cacheWriteTokens"):
            result[name] += int(record.get(name, 0))
        client = record.get("client") or "unknown"
        result["clients"][client] = result["clients"].get(client, 0) + tokens
        result["clientCosts"][client] = round(result["clientCosts"].get(client, 0) + cost, 6)
    return result


class Handler(BaseHTTPRequestHandler):
    def send_json(self, status, body):
        data = json.dumps(body).encode()
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def authorised(self):
        return any(value.strip() == options.secret for value in self.headers.values())

    def do_GET(self):
        if self.path.split("?")[0].rstrip("/") != "/api/stats":
            return self.send_json(404, {"error": "not found"})
        if not self.authorised():
            return self.send_json(401, {"error": "management key required"})
        records = read_ledger()
        today = datetime.datetime.now(datetime.timezone.utc).date().isoformat()
        devices = {}
        for record in records:
            devices[record.get("device") or "unknown"] = max(devices.get(record.get("device") or "unknown", ""), record["at"])
        self.send_json(200, {
            "periods": {
                "today": period([r for r in records if r["at"][:10] == today]),
                "month": period([r for r in records if r["at"][:7] == today[:7]]),
                "allTime": period(records)},
            "devices": [{"id": device, "lastSeenAt": seen} for device, seen in sorted(devices.items())]})

    def do_POST(self):
        if self.path.split("?")[0].rstrip("/") != "/api/usage":
            return self.send_json(404, {"error": "not found"})
        if not self.authorised():
            return self.send_json(401, {"error": "management key required"})
        try:
            record = json.loads(self.rfile.read(int(self.headers.get("Content-Length") or 0)) or b"{}")
            for name in COUNTS:
                if int(record.get(name, 0)) < 0:
                    raise ValueError(f"{name} must not be negative")
            if float(record.get("costUsd", 0)) < 0:
                raise ValueError("costUsd must not be negative")
            at = record.get("at") or datetime.datetime.now(datetime.timezone.utc).isoformat()
            record["at"] = datetime.datetime.fromisoformat(at.replace("Z", "+00:00")).astimezone(datetime.timezone.utc).isoformat()
        except (ValueError, TypeError, AttributeError) as error:
            return self.send_json(400, {"error": str(error)})
        with open(options.ledger, "a", encoding="utf-8") as handle:
            handle.write(json.dumps(record) + "\n")
        self.send_json(200, {"recorded": True})


print(f"TokenMonitor host hub stand-in on http://{options.host}:{options.port}", flush=True)
ThreadingHTTPServer((options.host, options.port), Handler).serve_forever()
