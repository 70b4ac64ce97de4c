#!/usr/bin/env python3
"""Stand-in for the connected phones (jobs 8, 11, 13, 14, 16). Not a real phone or the host's device service.

A TCP server on 127.0.0.1 speaking JSON lines. {"action": "listDevices"} lists the devices of
device_data.json; {"device": id, "action": A, "sequence": n, "params": [...]} is answered as that
device's settings say: for obtainUserConsent its "consent" ("1" allow, "0" deny, absent: no answer),
for getFastbootVars its "fastbootVars", for flash its "flashResult" (SUCCESS or FAILED).
Usage: python3 device.py [port]   (default 18323)
"""
import json, os, socketserver, sys

PORT = int(sys.argv[1]) if len(sys.argv) > 1 else 18323
DATA = json.load(open(os.path.join(os.path.dirname(os.path.abspath(__file__)), "device_data.json")))
DEVICES = {d["id"]: d for d in DATA["devices"]}


class Handler(socketserver.StreamRequestHandler):
    def handle(self):
        for line in self.rfile:
            request = json.loads(line)
            action = request["action"]
            answer = {"action": action + "Response", "sequence": request.get("sequence")}
            if action == "listDevices":
                answer["devices"] = DATA["devices"]
            elif action == "getFastbootVars":
                answer["content"] = [{"Key": k, "Value": v} for k, v in DEVICES[request["device"]].get("fastbootVars", {}).items()]
            elif action == "flash":
                answer["content"] = [{"Key": "result", "Value": DEVICES[request["device"]].get("flashResult", "FAILED")}]
            else:
                value = DEVICES.get(request.get("device"), {}).get("consent")
                if value is None:
                    continue
                answer["content"] = [{"Key": p, "Value": value} for p in request.get("params") or []]
            self.wfile.write((json.dumps(answer) + "\n").encode())


class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True


if __name__ == "__main__":
    Server(("127.0.0.1", PORT), Handler).serve_forever()
