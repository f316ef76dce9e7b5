#!/usr/bin/env python3
"""Stand-in for the vendor's exchange rate web service (Services.asmx), which can't be had.

Answers the SOAP 1.1 GetRates call of Valsara.Advantage.AdvantageServices.Services with the rates list built from
the table below, in the format of the Rates file: 'date;Name,CODE,rate;...', rate = units of the currency per US dollar.
The program reaches it through its proxy setting:
    python3 stubs/RateService/rate_service.py [PORT]      (default 8089)
    http_proxy=http://127.0.0.1:PORT  MONO_IOMAP=all mono bin/Debug/net48/Advantage.exe
"""
import datetime
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import urlsplit
from xml.sax.saxutils import escape

RATES = [
    ("Argentine Peso", "ARS", "1041.2"),
    ("Australian Dollar", "AUD", "1.5731"),
    ("Brazilian Real", "BRL", "5.9846"),
    ("British Pound", "GBP", "0.7892"),
    ("Canadian Dollar", "CAD", "1.3975"),
    ("Chinese Yuan", "CNY", "7.2468"),
    ("Czech Koruna", "CZK", "23.874"),
    ("Danish Krone", "DKK", "6.8105"),
    ("Euro", "EUR", "0.9128"),
    ("Hungarian Forint", "HUF", "372.64"),
    ("Indian Rupee", "INR", "86.42"),
    ("Israeli New Shekel", "ILS", "3.5571"),
    ("Japanese Yen", "JPY", "149.87"),
    ("Mexican Peso", "MXN", "19.874"),
    ("New Zealand Dollar", "NZD", "1.7316"),
    ("Norwegian Krone", "NOK", "10.9422"),
    ("Polish Zloty", "PLN", "3.9412"),
    ("Singapore Dollar", "SGD", "1.3418"),
    ("South African Rand", "ZAR", "18.2215"),
    ("South Korean Won", "KRW", "1438.5"),
    ("Swedish Krona", "SEK", "10.4937"),
    ("Swiss Franc", "CHF", "0.8815"),
    ("Thai Baht", "THB", "33.92"),
    ("US Dollar", "USD", "1"),
]

RESPONSE = ('<?xml version="1.0" encoding="utf-8"?>'
            '<soap:Envelope xmlns:soap="http://schemas.xmlsoap.org/soap/envelope/" '
            'xmlns:xsi="http://www.w3.org/2001/XMLSchema-instance" xmlns:xsd="http://www.w3.org/2001/XMLSchema">'
            '<soap:Body><GetRatesResponse xmlns="http://tempuri.org/"><GetRatesResult>{}</GetRatesResult>'
            '</GetRatesResponse></soap:Body></soap:Envelope>')


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        # The proxy form of the request line carries the absolute URL.
        if urlsplit(self.path).path.lower() != "/services.asmx" or b"GetRates" not in body:
            self.send_error(404)
            return
        rates = [datetime.date.today().isoformat()] + [",".join(r) for r in RATES]
        data = RESPONSE.format(escape(";".join(rates))).encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "text/xml; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


if __name__ == "__main__":
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 8089
    HTTPServer(("127.0.0.1", port), Handler).serve_forever()
