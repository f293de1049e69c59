#!/usr/bin/env python3
# Stand-in for the local model gateways the program connects to, OmniRoute (its OmniRoute
# settings' API endpoint and key) and Magpie (frontend setting tokenMonitor.magpieAddress), which
# this machine does not have. Both speak the OpenAI-compatible HTTP API; start one process for
# each with its own --name, port, key and model list (--models: one model id a line, optionally
# "<TAB>context length<TAB>max output tokens"):
#   GET  /health                 {"status": "ok", "name", "models": N}
#   GET  /v1/models              {"object": "list", "data": [{"id", "object": "model", "owned_by",
#                                 "context_length", "max_output_tokens"}]}
#   POST /v1/chat/completions    echoes the last user message; usage = word counts of prompt and
#                                 reply; the model must be in the list (else 404)
#   GET  /v1/usage               the usage recorded so far, per model and in total
# With --api-key every /v1 call needs "Authorization: Bearer KEY" (else 401).
# Run: python3 stubs/web-hosts/llm_gateway.py --name omniroute --port 5095 --models FILE [--api-key KEY]
import argparse
import json
import threading
import time
import uuid
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

parser = argparse.ArgumentParser()
parser.add_argument("--name", required=True)
parser.add_argument("--host", default="127.0.0.1")
parser.add_argument("--port", type=int, required=True)
parser.add_argument("--models", required=True)
parser.add_argument("--api-key")
options = parser.parse_args()
usage, lock = {}, threading.Lock()


def models():
    result = []
    for line in open(options.models, encoding="utf-8"):
        fields = line.rstrip("\n").split("\t")
        if fields[0].strip():
            result.append({"id": fields[0].strip(), "object": "model",
                           "owned_by": fields[0].split("/")[0] if "/" in fields[0] else options.name,
                           "context_length": int(fields[1]) if len(fields) > 1 else None,
                           "max_output_tokens": int(fields[2]) if len(fields) > 2 else None})
    return result


def text_of(content):
    if isinstance(content, list):
        return " ".join(part.get("text", "") for part in content if isinstance(part, dict))
    return content or ""


class Handler(BaseHTTPRequestHandler):
    def send_json(self, status, body):
        data = json.dumps(body).encode()
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def authorised(self):
        return not options.api_key or self.headers.get("Authorization", "") == f"Bearer {options.api_key}"

    def do_GET(self):
        path = self.path.split("?")[0].rstrip("/")
        if path == "/health":
            return self.send_json(200, {"status": "ok", "name": options.name, "models": len(models())})
        if not self.authorised():
            return self.send_json(401, {"error": {"message": "invalid api key", "type": "authentication_error"}})
        if path == "/v1/models":
            return self.send_json(200, {"object": "list", "data": models()})
        if path == "/v1/usage":
            with lock:
                totals = {name: sum(entry[name] for entry in usage.values())
                          for name in ("requests", "prompt_tokens", "completion_tokens")}
                return self.send_json(200, {"models": usage, "total": totals})
        return self.send_json(404, {"error": {"message": "not found"}})

    def do_POST(self):
        if self.path.split("?")[0].rstrip("/") != "/v1/chat/completions":
            return self.send_json(404, {"error": {"message": "not found"}})
        if not self.authorised():
            return self.send_json(401, {"error": {"message": "invalid api key", "type": "authentication_error"}})
        try:
            request = json.loads(self.rfile.read(int(self.headers.get("Content-Length") or 0)))
            messages = request["messages"]
        except (ValueError, KeyError, TypeError):
            return self.send_json(400, {"error": {"message": "messages are required", "type": "invalid_request_error"}})
        if request.get("model") not in {model["id"] for model in models()}:
            return self.send_json(404, {"error": {"message": f"model {request.get('model')} not found"}})
        prompt = " ".join(text_of(message.get("content")) for message in messages)
        reply = next((text_of(m.get("content")) for m in reversed(messages) if m.get("role") == "user"), "")
        counts = {"prompt_tokens": len(prompt.split()), "completion_tokens": len(reply.split())}
        with lock:
            entry = usage.setdefault(request["model"], {"requests": 0, "prompt_tokens": 0, "completion_tokens": 0})
            entry["requests"] += 1
            for name, value in counts.items():
                entry[name] += value
        self.send_json(200, {
            "id": f"chatcmpl-{uuid.uuid4().hex}", "object": "chat.completion", "created": int(time.time()),
            "model": request["model"],
            "choices": [{"index": 0, "message": {"role": "assistant", "content": reply}, "finish_reason": "stop"}],
            "usage": {**counts, "total_tokens": sum(counts.values())}})


print(f"{options.name} gateway stand-in on http://{options.host}:{options.port}", flush=True)
ThreadingHTTPServer((options.host, options.port), Handler).serve_forever()
