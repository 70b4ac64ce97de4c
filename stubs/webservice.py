#!/usr/bin/env python3
"""Stand-in for the repair web service (jobs 1-5, 8, 9, 14). Not the real service.

Answers each endpoint from webservice_data.json by filtering on the request, as {code, desc, data};
records what the sync and upload calls send (GET /records lists them) and serves the ROM files
(built from the data file as zips, marked for unzipping where the data file says) with Range and
HEAD support under /files/.
Usage: python3 webservice.py [port]   (default 18321, on 127.0.0.1)
"""
import base64, hashlib, io, json, os, sys, threading, zipfile
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

PORT = int(sys.argv[1]) if len(sys.argv) > 1 else 18321
BASE = "http://127.0.0.1:%d" % PORT
DATA = json.load(open(os.path.join(os.path.dirname(os.path.abspath(__file__)), "webservice_data.json")))
FILES = {}
for name, entries in DATA["files"].items():
    buf = io.BytesIO()
    with zipfile.ZipFile(buf, "w") as z:
        for entry, text in entries.items():
            z.writestr(entry, text)
    FILES[name] = buf.getvalue()
RECORDS = []
LOCK = threading.Lock()
EMPTY = (None, "", "-1", "Lack")


def file_resource(name, kind, unzip=False):
    if not name:
        return None
    return {"Name": name, "URI": BASE + "/files/" + name, "MD5": hashlib.md5(FILES[name]).hexdigest(), "Type": kind,
            "UnZip": unzip}


def product(model):
    return next((p for p in DATA["products"] if p["ModelName"].lower() == (model or "").lower()), None)


def match_resources(model, params):
    """The one resource of the model that fits params, or the next parameter to choose."""
    fits = [r for r in DATA["resources"] if r["modelName"].lower() == (model or "").lower()
            and all(params.get(k) in EMPTY or params.get(k) == v for k, v in r["params"].items())]
    if not fits:
        return None
    if len(fits) > 1:
        key = next(k for r in fits for k, v in r["params"].items() if params.get(k) in EMPTY
                   and len({f["params"].get(k) for f in fits}) > 1)
        return {"ParamProperty": {"PropertyName": DATA["paramNames"].get(key, key), "PropertyValue": key},
                "ParamValues": sorted({f["params"][key] for f in fits if key in f["params"]})}
    r = fits[0]
    return {"Brand": r["Brand"], "ModelName": r["modelName"], "HWCode": r["HWCode"],
            "RecipeResource": product(r["modelName"])["Recipe"], "RomResource": file_resource(r["rom"], "ROM", r.get("unzip", False)),
            "ToolResource": file_resource(r.get("tool"), "TOOL"), "IconResource": None, "CountryCode": None}


def answer(path, req):
    if path == "/rescue/categorybrand":
        return [{"category": c["category"], "brandName": b["Value"], "brandId": b["Id"], "brandKey": b["Key"]}
                for c in DATA["categories"] for b in c["brands"]]
    if path == "/rescue/brands":
        return next((c["brands"] for c in DATA["categories"] if c["category"] == req.get("category")), None)
    if path == "/rescue/modellist":
        found = [p for p in DATA["products"] if p["category"] == req.get("category") and p["brand"] == req.get("brand")
                 and req.get("marketName") in (None, p["MarketName"])]
        models = lambda ps: [{"ModelName": p["ModelName"], "MarketName": p["MarketName"], "Recipe": p["Recipe"],
                              "PlatForm": p.get("platForm"), "ReadSupport": p.get("readSupport", False)} for p in ps]
        here = [p for p in found if p["country"] == req.get("country", "")]
        return {"ModelList": models(here), "MoreModelList": models([p for p in found if p not in here])} if found else None
    if path == "/rescue/modelname":
        return {"ModelList": [{"ModelName": p["ModelName"], "MarketName": p["MarketName"]} for p in DATA["products"]]}
    if path == "/rescue/recipe":
        p = product(req.get("modelName"))
        return p and {"ModelName": p["ModelName"], "MarketName": p["MarketName"], "Recipe": p["Recipe"]}
    if path == "/rescue/hwcode":
        codes = DATA["hwcodes"].get(req.get("ModelName"))
        return codes and {"ModelName": req.get("ModelName"), "HWCodes": codes}
    if path in ("/rescue/resources", "/rescue/evritraresources", "/rescue/motoresources"):
        return match_resources(req.get("modelName"), req)
    if path == "/rescue/automatch/getparamsmapping":
        model = (req.get("modelName") or "").lower()
        return {"params": sorted({k for r in DATA["resources"] if r["modelName"].lower() == model for k in r["params"]})}
    if path == "/rescue/automatch/getrom":
        return match_resources(req.get("modelName"), req.get("params") or {})
    if path == "/rescue/checksupportfastboot":
        return DATA["fastbootModels"]
    if path == "/rescue/steptips":
        return [{"TipsKey": t["TipsKey"], "TipsTitle": t["TipsTitle"], "TipsContent": base64.b64encode(t["xaml"].encode()).decode()}
                for t in DATA["steptips"] if req.get("modelName") in (None, t["TipsKey"])]
    if path == "/rescue/help":
        prompts = DATA["help"].get(req.get("GroupName"))
        return prompts and {"GroupName": req.get("GroupName"), "Prompts": prompts}
    if path in ("/rescue/syncinfo", "/rescue/failedupload"):
        with LOCK:
            RECORDS.append({"path": path, "body": req})
            return len(RECORDS)
    raise KeyError(path)


class Handler(BaseHTTPRequestHandler):
    def send(self, status, body, ctype="application/json", headers=()):
        self.send_response(status)
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(body)))
        for k, v in headers:
            self.send_header(k, v)
        self.end_headers()
        self.wfile.write(body)

    def requested_file(self):
        return FILES.get(self.path[len("/files/"):]) if self.path.startswith("/files/") else None

    def do_GET(self):
        if self.path == "/records":
            with LOCK:
                return self.send(200, json.dumps(RECORDS).encode())
        if self.path.startswith("/recipes/") and self.path[len("/recipes/"):] in DATA["recipes"]:
            return self.send(200, json.dumps(DATA["recipes"][self.path[len("/recipes/"):]]).encode())
        data = self.requested_file()
        if data is None:
            return self.send(404, b"")
        start = int(self.headers.get("Range", "bytes=0-")[6:].split("-")[0] or 0)
        if start:
            return self.send(206, data[start:], "application/octet-stream",
                             [("Content-Range", "bytes %d-%d/%d" % (start, len(data) - 1, len(data)))])
        self.send(200, data, "application/octet-stream")

    def do_HEAD(self):
        data = self.requested_file()
        self.send_response(404 if data is None else 200)
        self.send_header("Content-Length", str(len(data or b"")))
        self.end_headers()

    def do_POST(self):
        raw = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        if self.headers.get("Content-Type", "").startswith("multipart/"):
            req = {"multipart": raw.decode("utf-8", "replace")}
        else:
            req = json.loads(raw or b"{}") or {}
        try:
            data = answer(self.path, req if isinstance(req, dict) else {})
        except KeyError:
            return self.send(404, b"")
        code, desc = ("0000", "success") if data is not None else ("4040", "not found")
        self.send(200, json.dumps({"code": code, "desc": desc, "data": data}).encode())

    def log_message(self, *args):
        pass


if __name__ == "__main__":
    ThreadingHTTPServer(("127.0.0.1", PORT), Handler).serve_forever()
