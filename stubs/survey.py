#!/usr/bin/env python3
"""Stand-in for the uninstall survey server (job 17). Not the real server.

POST /survey/questions answers the questions of survey_data.json; POST /survey/answer records the
posted answers (GET /records lists them) and answers code "0000" with a desc.
Usage: python3 survey.py [port]   (default 18322, on 127.0.0.1)
"""
import json, os, sys
from http.server import BaseHTTPRequestHandler, HTTPServer

PORT = int(sys.argv[1]) if len(sys.argv) > 1 else 18322
DATA = json.load(open(os.path.join(os.path.dirname(os.path.abspath(__file__)), "survey_data.json")))
RECORDS = []


class Handler(BaseHTTPRequestHandler):
    def send(self, value):
        body = json.dumps(value).encode()
        self.send_response(200)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_GET(self):
        self.send(RECORDS)

    def do_POST(self):
        body = json.loads(self.rfile.read(int(self.headers.get("Content-Length", 0))) or b"{}")
        if self.path == "/survey/questions":
            return self.send(DATA)
        RECORDS.extend(body.get("records") or [])
        self.send({"code": "0000", "desc": "Thanks, %d answers received" % len(body.get("records") or [])})

    def log_message(self, *args):
        pass


if __name__ == "__main__":
    HTTPServer(("127.0.0.1", PORT), Handler).serve_forever()
