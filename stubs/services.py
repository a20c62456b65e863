#!/usr/bin/env python3
"""Stand-ins, at http://127.0.0.1:8090/, for the outside services that the site calls (see README.md).

- SMS gateways: GET /send.aspx (numbers, message) and GET /pushsms.php (to, message). Each message is
  printed and kept; GET /messages?to=NUMBER answers the messages sent to that number, as JSON.
- IFSC and PIN-code look-ups: GET /ifsc/CODE and GET /pincode/PIN answer from lookup.json in the shape
  of the services that the code names; an unknown code is not found.
- Payment gateway (a billing service, so a plain stand-in): POST /theia/api/v1/initiateTransaction
  checks head.signature, the HMAC-SHA256 of the body with the merchant key of src/Web.config as
  stubs/Paytm/Checksum.cs makes it, and answers body.txnToken; POST /theia/api/v1/showPaymentPage sends
  the browser back to the order's callbackUrl. Every order stays unpaid (TXN_FAILURE): only a test's
  own call, POST /orders/ID/paid, marks one paid. GET /orders/ID shows what the gateway received, and
  a test's POST /merchant-key sets the key that it checks signatures with.
"""
import hashlib
import hmac
import html
import json
import os
import secrets
import xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

here = os.path.dirname(os.path.abspath(__file__))
settings = {e.get("key"): e.get("value") for e in ET.parse(os.path.join(here, "..", "src", "Web.config")).iter("add")}
merchant_keys = {settings["MID"]: settings["MerchantKey"]}
with open(os.path.join(here, "lookup.json"), encoding="utf-8") as f:
    lookup = json.load(f)
messages, orders = {}, {}


def fields(text):
    return {k: v[0] for k, v in parse_qs(text).items()}


class Handler(BaseHTTPRequestHandler):
    def answer(self, status, body, content_type="application/json"):
        data = (body if isinstance(body, str) else json.dumps(body)).encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", content_type + "; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_GET(self):
        url = urlsplit(self.path)
        query, parts = fields(url.query), url.path.strip("/").split("/")
        if url.path in ("/send.aspx", "/pushsms.php"):
            to = query.get("numbers") or query.get("to")
            messages.setdefault(to, []).append(query.get("message", ""))
            print("SMS to %s: %s" % (to, query.get("message", "")), flush=True)
            return self.answer(200, "sent", "text/plain")
        if url.path == "/messages":
            return self.answer(200, messages.get(query.get("to"), []))
        if len(parts) == 2 and parts[0] == "ifsc" and parts[1].upper() in lookup["ifsc"]:
            return self.answer(200, lookup["ifsc"][parts[1].upper()])
        if len(parts) == 2 and parts[0] == "pincode":
            offices = lookup["pincode"].get(parts[1])
            if offices:
                return self.answer(200, [{"Message": "Number of pincode(s) found:%d" % len(offices), "Status": "Success", "PostOffice": offices}])
            return self.answer(200, [{"Message": "No records found", "Status": "Error", "PostOffice": None}])
        if len(parts) == 2 and parts[0] == "orders" and parts[1] in orders:
            return self.answer(200, orders[parts[1]])
        self.answer(404, "Not Found", "text/plain")

    def do_POST(self):
        url = urlsplit(self.path)
        query, parts = fields(url.query), url.path.strip("/").split("/")
        raw = self.rfile.read(int(self.headers.get("Content-Length", 0))).decode("utf-8")
        if url.path == "/theia/api/v1/initiateTransaction":
            request = json.loads(raw)
            signed = raw[raw.index('"body":') + len('"body":'):-1]  # the body as the merchant serialized and signed it
            expected = hmac.new(merchant_keys.get(query.get("mid"), "").encode(), signed.encode(), hashlib.sha256).hexdigest()
            if not hmac.compare_digest(request["head"].get("signature", ""), expected):
                return self.answer(200, {"head": {}, "body": {"resultInfo": {"resultStatus": "F", "resultCode": "2005", "resultMsg": "Checksum provided is invalid"}}})
            token = secrets.token_hex(16)
            orders[query["orderId"]] = {"mid": query["mid"], "txnToken": token, "status": "TXN_FAILURE", "request": request["body"]}
            return self.answer(200, {"head": {}, "body": {"resultInfo": {"resultStatus": "S", "resultCode": "0000", "resultMsg": "Success"}, "txnToken": token}})
        if url.path == "/theia/api/v1/showPaymentPage":
            form = fields(raw)
            order = orders.get(form.get("orderId"))
            if not order or order["txnToken"] != form.get("txnToken"):
                return self.answer(400, "Invalid transaction token", "text/plain")
            paid = order["status"] == "TXN_SUCCESS"
            result = {"ORDERID": form["orderId"], "TXNAMOUNT": order["request"]["txnAmount"]["value"], "STATUS": order["status"],
                      "RESPMSG": "Txn Success" if paid else "Payment was not completed"}
            inputs = "".join('<input type="hidden" name="%s" value="%s">' % (k, html.escape(v)) for k, v in result.items())
            return self.answer(200, '<form method="post" action="%s">%s</form><script>document.forms[0].submit()</script>'
                               % (html.escape(order["request"]["callbackUrl"]), inputs), "text/html")
        if len(parts) == 3 and parts[0] == "orders" and parts[1] in orders and parts[2] == "paid":
            orders[parts[1]]["status"] = "TXN_SUCCESS"
            return self.answer(200, orders[parts[1]])
        if url.path == "/merchant-key":
            merchant_keys[settings["MID"]] = raw
            return self.answer(200, "set", "text/plain")
        self.answer(404, "Not Found", "text/plain")

    def log_message(self, *args):
        pass


ThreadingHTTPServer(("127.0.0.1", 8090), Handler).serve_forever()
