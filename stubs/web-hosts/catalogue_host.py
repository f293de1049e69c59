#!/usr/bin/env python3
# Stand-in for the remote catalogue hosts the program reads, which this machine cannot reach: the
# server version index (VersionIndex:IndexUrl), the tips index, the model catalogue
# (ModelCatalog:RemoteCatalogUrl), the task community gallery (PCode:CalreroTaskCommunityGallery),
# the promote index (Promote:IndexBaseUrl: promote.json, promote_content.json, images) and the
# RSS feed (RssFeed:FeedUrl), the template index (TemplateIndex:BaseUrl), the docs preset index
# (DocsPresets:BaseUrl) and the design site (DesignSite:IndexBaseUrl). It serves the files of the
# folder it is given (--root), with Content-Type, ETag and Last-Modified, and answers If-None-Match
# with 304. Two answers are
# computed when no such file exists:
#   <dir>/index.json, where <dir>/releases/<channel>/<version>/ holds release files: the version
#       index (updatedAt, versions with files and assets, channels stable/beta/preview/custom)
#   <dir>/rss.xml, where <dir>/news/ holds text files: an RSS 2.0 feed, one item a file (title =
#       first line, description = the rest, pubDate = the file's time, newest first)
# Run: python3 stubs/web-hosts/catalogue_host.py --port 5091 --root FOLDER
import argparse
import datetime
import email.utils
import hashlib
import html
import json
import mimetypes
import os
import urllib.parse
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

parser = argparse.ArgumentParser()
parser.add_argument("--host", default="127.0.0.1")
parser.add_argument("--port", type=int, default=5091)
parser.add_argument("--root", required=True)
options = parser.parse_args()
root = os.path.abspath(options.root)


def iso(timestamp):
    return datetime.datetime.fromtimestamp(timestamp, datetime.timezone.utc).isoformat().replace("+00:00", "Z")


def version_index(folder, url_dir):
    releases = os.path.join(folder, "releases")
    versions, channels, newest = [], {"stable": [], "beta": [], "preview": [], "custom": {}}, 0
    for channel in sorted(os.listdir(releases)):
        channel_dir = os.path.join(releases, channel)
        names = sorted((name for name in os.listdir(channel_dir) if os.path.isdir(os.path.join(channel_dir, name))),
                       key=lambda name: os.path.getmtime(os.path.join(channel_dir, name)), reverse=True)
        for version in names:
            files, assets = [], []
            for name in sorted(os.listdir(os.path.join(channel_dir, version))):
                stat = os.stat(os.path.join(channel_dir, version, name))
                path = f"{url_dir}releases/{channel}/{version}/{name}"
                newest = max(newest, stat.st_mtime)
                files.append(path)
                assets.append({"name": name, "size": stat.st_size, "path": path, "lastModified": iso(stat.st_mtime)})
            versions.append({"version": version, "files": files, "assets": assets})
        target = channels[channel] if channel in ("stable", "beta", "preview") else channels["custom"].setdefault(channel, [])
        target.extend(names)
    return json.dumps({"updatedAt": iso(newest) if newest else "", "versions": versions, "channels": channels}), "application/json"


def rss_feed(folder, url_dir, host):
    news = os.path.join(folder, "news")
    names = sorted((name for name in os.listdir(news) if os.path.isfile(os.path.join(news, name))),
                   key=lambda name: os.path.getmtime(os.path.join(news, name)), reverse=True)
    items = []
    for name in names:
        path = os.path.join(news, name)
        lines = open(path, encoding="utf-8", errors="replace").read().splitlines() or [name]
        link = f"http://{host}{url_dir}news/{urllib.parse.quote(name)}"
        items.append(f"<item><title>{html.escape(lines[0].lstrip('# '))}</title><link>{html.escape(link)}</link>"
                     f"<guid>{html.escape(link)}</guid><pubDate>{email.utils.formatdate(os.path.getmtime(path), usegmt=True)}</pubDate>"
                     f"<description>{html.escape(chr(10).join(lines[1:]).strip())}</description></item>")
    channel = f"<title>{html.escape(url_dir)}</title><link>http://{html.escape(host)}{html.escape(url_dir)}</link><description>news</description>"
    return f'<?xml version="1.0" encoding="utf-8"?><rss version="2.0"><channel>{channel}{"".join(items)}</channel></rss>', "application/rss+xml"


class Handler(BaseHTTPRequestHandler):
    def answer(self, head):
        url_path = urllib.parse.unquote(urllib.parse.urlsplit(self.path).path)
        target = os.path.abspath(os.path.join(root, url_path.lstrip("/")))
        if target != root and not target.startswith(root + os.sep):
            return self.send_plain(404, "not found", head)
        folder, name = os.path.split(target)
        url_dir = url_path[: len(url_path) - len(name)]
        if os.path.isfile(target):
            body = open(target, "rb").read()
            content_type = mimetypes.guess_type(target)[0] or "application/octet-stream"
            modified = os.path.getmtime(target)
        elif name == "index.json" and os.path.isdir(os.path.join(folder, "releases")):
            text, content_type = version_index(folder, url_dir)
            body, modified = text.encode(), os.path.getmtime(os.path.join(folder, "releases"))
        elif name == "rss.xml" and os.path.isdir(os.path.join(folder, "news")):
            text, content_type = rss_feed(folder, url_dir, self.headers.get("Host", f"{options.host}:{options.port}"))
            body, modified = text.encode(), os.path.getmtime(os.path.join(folder, "news"))
        else:
            return self.send_plain(404, "not found", head)
        etag = '"' + hashlib.sha1(body).hexdigest() + '"'
        if self.headers.get("If-None-Match") == etag:
            self.send_response(304)
            self.send_header("ETag", etag)
            return self.end_headers()
        self.send_response(200)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(body)))
        self.send_header("ETag", etag)
        self.send_header("Last-Modified", email.utils.formatdate(modified, usegmt=True))
        self.end_headers()
        if not head:
            self.wfile.write(body)

    def send_plain(self, status, text, head):
        self.send_response(status)
        self.send_header("Content-Type", "text/plain")
        self.send_header("Content-Length", str(len(text)))
        self.end_headers()
        if not head:
            self.wfile.write(text.encode())

    def do_GET(self):
        self.answer(head=False)

    def do_HEAD(self):
        self.answer(head=True)


print(f"Catalogue stand-in serving {root} on http://{options.host}:{options.port}", flush=True)
ThreadingHTTPServer((options.host, options.port), Handler).serve_forever()
