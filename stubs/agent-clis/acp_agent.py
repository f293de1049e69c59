# Shared body of the stand-ins for the ACP coding-agent tools (kiro-cli, qodercli, kimi, gemini, junie, deepagents, codebuddy, hermes, copilot, dsh, codex, opencode, omp), which this
# machine does not have; each tool's own launcher calls run() with its name and ACP-mode
# arguments. It speaks the Agent Client Protocol (JSON-RPC 2.0, one message a line on stdio): initialize, authenticate,
# session/new, session/load, session/set_model, session/prompt and session/cancel. A prompt is
# answered by streaming its own text back as agent_message_chunk updates, one word at a time
# with the whitespace before it, as the tools' text chunks carry their spaces.
# A prompt line "read: PATH" first asks permission and reads the file through the client's
# fs/read_text_file, and the file's text is appended to the answer. Token counts in the result's
# _meta.usage are the word counts of prompt and answer, unless the prompt asks for others with
# "[usage input=N output=M]". Nothing is canned: everything it says comes from its input.
# A tool started with replays=True keeps each session's assistant text in a file under the temp
# folder and streams it back as agent_message_chunk updates on session/load, as ACP's session
# loading replays the conversation.
import json
import os
import re
import sys
import tempfile
import uuid

VERSION = "0.0.0 (stand-in)"
sessions = {}
TOOL = ["acp-agent"]
STATE = [None]
next_id = [1000]


def send(obj):
    sys.stdout.write(json.dumps(obj) + "\n")
    sys.stdout.flush()


def call_client(method, params):
    next_id[0] += 1
    request_id = next_id[0]
    send({"jsonrpc": "2.0", "id": request_id, "method": method, "params": params})
    for raw in sys.stdin:
        raw = raw.strip()
        if not raw:
            continue
        message = json.loads(raw)
        if message.get("id") == request_id and "method" not in message:
            if "error" in message:
                raise RuntimeError(message["error"].get("message", "client error"))
            return message.get("result")
    raise RuntimeError("client closed the connection")


def update(session_id, body):
    send({"jsonrpc": "2.0", "method": "session/update",
          "params": {"sessionId": session_id, "update": body}})


def stream(session_id, text):
    words = re.findall(r"\s*\S+", text)
    for word in words:
        update(session_id, {"sessionUpdate": "agent_message_chunk",
                            "content": {"type": "text", "text": word}})
    return "".join(words)


def transcript(session_id):
    return os.path.join(STATE[0], session_id + ".txt")


def prompt(params):
    session_id = params["sessionId"]
    if session_id not in sessions:
        raise KeyError("unknown session " + session_id)
    text = "".join(block.get("text", "") for block in params.get("prompt", [])
                   if block.get("type") == "text")
    answer = text
    wanted = re.search(r"^read: (.+)$", text, re.MULTILINE)
    if wanted:
        path = wanted.group(1).strip()
        call_id = "call_" + uuid.uuid4().hex[:8]
        update(session_id, {"sessionUpdate": "tool_call", "toolCallId": call_id, "title": "Read " + path,
                            "kind": "read", "status": "pending", "rawInput": {"path": path}})
        permission = call_client("session/request_permission", {
            "sessionId": session_id,
            "toolCall": {"toolCallId": call_id, "title": "Read " + path},
            "options": [{"optionId": "allow", "name": "Allow", "kind": "allow_once"},
                        {"optionId": "reject", "name": "Reject", "kind": "reject_once"}]})
        outcome = (permission or {}).get("outcome", {})
        if outcome.get("outcome") == "selected" and outcome.get("optionId") == "allow":
            content = call_client("fs/read_text_file", {"sessionId": session_id, "path": path})["content"]
            update(session_id, {"sessionUpdate": "tool_call_update", "toolCallId": call_id,
                                "status": "completed", "rawOutput": {"content": content}})
            answer = text + "\n" + content
        else:
            update(session_id, {"sessionUpdate": "tool_call_update", "toolCallId": call_id, "status": "failed"})
    streamed = stream(session_id, answer)
    if STATE[0]:
        with open(transcript(session_id), "a", encoding="utf-8") as kept:
            kept.write(streamed)
    usage = re.search(r"\[usage input=(\d+) output=(\d+)\]", text)
    input_tokens, output_tokens = ((int(usage.group(1)), int(usage.group(2))) if usage
                                   else (len(text.split()), len(answer.split())))
    return {"stopReason": "end_turn",
            "_meta": {"usage": {"inputTokens": input_tokens, "outputTokens": output_tokens},
                      "model": sessions[session_id].get("model")}}


def handle(method, params):
    if method == "initialize":
        return {"protocolVersion": min(params.get("protocolVersion", 1), 1),
                "agentCapabilities": {"loadSession": True, "promptCapabilities": {"image": False}},
                "authMethods": [], "agentInfo": {"name": TOOL[0], "version": VERSION}}
    if method == "authenticate":
        return {}
    if method == "session/new":
        session_id = "sess_" + uuid.uuid4().hex[:12]
        sessions[session_id] = {"cwd": params.get("cwd")}
        return {"sessionId": session_id}
    if method == "session/load":
        sessions[params["sessionId"]] = {"cwd": params.get("cwd")}
        if STATE[0] and os.path.exists(transcript(params["sessionId"])):
            with open(transcript(params["sessionId"]), encoding="utf-8") as kept:
                stream(params["sessionId"], kept.read())
        return {}
    if method == "session/set_model":
        sessions[params["sessionId"]]["model"] = params["modelId"]
        return {}
    if method == "session/prompt":
        return prompt(params)
    raise NotImplementedError(method)


def run(tool, acp_arguments, replays=False):
    TOOL[0] = tool
    if replays:
        STATE[0] = os.path.join(tempfile.gettempdir(), tool + "-stand-in-sessions")
        os.makedirs(STATE[0], exist_ok=True)
    if "--version" in sys.argv[1:]:
        print(VERSION)
        return 0
    if sys.argv[1:1 + len(acp_arguments)] != acp_arguments:
        sys.stderr.write("usage: %s %s\n" % (tool, " ".join(acp_arguments)))
        return 2
    for raw in sys.stdin:
        raw = raw.strip()
        if not raw:
            continue
        message = json.loads(raw)
        if "id" not in message:
            continue  # notifications such as session/cancel need no answer
        try:
            send({"jsonrpc": "2.0", "id": message["id"], "result": handle(message["method"], message.get("params") or {})})
        except NotImplementedError as error:
            send({"jsonrpc": "2.0", "id": message["id"], "error": {"code": -32601, "message": "Method not found: %s" % error}})
        except Exception as error:  # noqa: BLE001 - reported to the client as a JSON-RPC error
            send({"jsonrpc": "2.0", "id": message["id"], "error": {"code": -32603, "message": str(error)}})
    return 0

