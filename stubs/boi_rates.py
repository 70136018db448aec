# Stand-in for the Bank of Israel's exchange-rates service, for runs on a machine that cannot reach it.
# Serves GET /PublicApi/GetExchangeRates on 127.0.0.1, computed from a CSV rates file (date,key,unit,rate).
# Usage: python3 stubs/boi_rates.py PORT RATES.csv
import csv
import json
import sys
from decimal import Decimal
from http.server import BaseHTTPRequestHandler, HTTPServer


def exchange_rates(path):
    rows = {}
    with open(path, newline="") as f:
        for row in csv.DictReader(f):
            rows.setdefault(row["key"], []).append(row)
    rates = []
    for key, days in rows.items():
        days.sort(key=lambda r: r["date"])
        latest = days[-1]
        rate = Decimal(latest["rate"])
        change = rate - Decimal(days[-2]["rate"]) if len(days) > 1 else Decimal(0)
        rates.append({"key": key, "currentExchangeRate": float(rate),
                      "currentChange": float(change), "unit": int(latest["unit"]),
                      "lastUpdate": latest["date"] + "T00:00:00"})
    return {"exchangeRates": rates}


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        if self.path != "/PublicApi/GetExchangeRates":
            self.send_error(404)
            return
        body = json.dumps(exchange_rates(sys.argv[2])).encode()
        self.send_response(200)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


if __name__ == "__main__":
    HTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
