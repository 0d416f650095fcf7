#!/usr/bin/env python3
"""Stand-in for the Telegram Bot API and the ChromeDriver download host, on 127.0.0.1.

GET serves the files under www/, laid out as the download host lays them out (a static host).
POST /bot{token}/sendMessage takes a message as Telegram does: 401 for a wrong token, 400 for a missing
chat_id or text or for HTML that Telegram refuses (unknown or unclosed tags), else {"ok":true,...};
each message taken is printed. Port and token come from App.config beside this file."""
import functools
import html.parser
import json
import os
import urllib.parse
import xml.etree.ElementTree as ET
from http.server import SimpleHTTPRequestHandler, ThreadingHTTPServer

HERE = os.path.dirname(os.path.abspath(__file__))
SETTINGS = {e.get("key"): e.get("value") for e in ET.parse(os.path.join(HERE, "App.config")).iter("add")}
TAGS = {"b", "strong", "i", "em", "u", "ins", "s", "strike", "del", "span", "tg-spoiler", "a", "code", "pre",
        "blockquote", "tg-emoji"}


class TagCheck(html.parser.HTMLParser):
    def __init__(self):
        super().__init__(convert_charrefs=True)
        self.open, self.error = [], None

    def handle_starttag(self, tag, attrs):
        if tag not in TAGS:
            self.error = self.error or f'Unsupported start tag "{tag}"'
        self.open.append(tag)

    def handle_endtag(self, tag):
        if not self.open or self.open.pop() != tag:
            self.error = self.error or f'Unexpected end tag "{tag}"'


def html_error(text):
    check = TagCheck()
    check.feed(text)
    check.close()
    return check.error or (f'Can\'t find end tag corresponding to start tag "{check.open[-1]}"' if check.open else None)


class Handler(SimpleHTTPRequestHandler):
    def do_POST(self):
        path = urllib.parse.urlparse(self.path).path
        form = urllib.parse.parse_qs(self.rfile.read(int(self.headers.get("Content-Length", 0))).decode())
        form = {k: v[0] for k, v in form.items()}
        if not path.endswith("/sendMessage"):
            return self.answer(404, {"ok": False, "error_code": 404, "description": "Not Found"})
        if path != f"/bot{SETTINGS['TelegramBotToken']}/sendMessage":
            return self.answer(401, {"ok": False, "error_code": 401, "description": "Unauthorized"})
        if "chat_id" not in form or "text" not in form:
            missing = "chat_id" if "chat_id" not in form else "text"
            return self.answer(400, {"ok": False, "error_code": 400, "description": f"Bad Request: {missing} is empty"})
        error = html_error(form["text"]) if form.get("parse_mode", "").upper() == "HTML" else None
        if error:
            return self.answer(400, {"ok": False, "error_code": 400,
                                     "description": f"Bad Request: can't parse entities: {error}"})
        print(f"--- message to chat {form['chat_id']} ---\n{form['text']}", flush=True)
        self.answer(200, {"ok": True, "result": {"message_id": 1, "chat": {"id": form["chat_id"]}, "text": form["text"]}})

    def answer(self, status, body):
        data = json.dumps(body, ensure_ascii=False).encode()
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


if __name__ == "__main__":
    port = urllib.parse.urlparse(SETTINGS["TelegramApiUrl"]).port
    handler = functools.partial(Handler, directory=os.path.join(HERE, "www"))
    print(f"stand-in server on http://127.0.0.1:{port}", flush=True)
    ThreadingHTTPServer(("127.0.0.1", port), handler).serve_forever()
