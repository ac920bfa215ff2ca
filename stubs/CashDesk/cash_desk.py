#!/usr/bin/env python3
"""STAND-IN for the cash desk (a shop's cash register) that drives the kiosk through the cash-desk
bridge (043) in its TCP mode: it connects to the kiosk, sends each command given on the command
line as a JSON request (with a new requestId, a UUID) ended by a 0x00 byte, and prints each
answer.

A command is a method name with optional key=value parameters, sent as JSON strings. The run makes
one transactionId and one operationId, used by every command that does not name its own.

  python3 stubs/CashDesk/cash_desk.py --port 7000 GetStatus "StarveldeNix amount=156.50" \
      GeveldeNixStatus GetCashBalance CashWithdrawal
"""
import argparse
import json
import socket
import uuid

NEEDS_TRANSACTION = {"StarveldeNix", "GeveldeNixStatus"}


def request(method, params, transaction_id, operation_id):
    if method in NEEDS_TRANSACTION:
        params.setdefault("transactionId", transaction_id)
    if method == "CashWithdrawal":
        params.setdefault("operationId", operation_id)
    message = {"method": method, "requestId": str(uuid.uuid4())}
    if params:
        message["params"] = params
    return json.dumps(message).encode("utf-8") + b"\x00"


def read_answer(link, buffer):
    while b"\x00" not in buffer:
        chunk = link.recv(4096)
        if not chunk:
            raise ConnectionError("the kiosk closed the connection")
        buffer += chunk
    answer, _, rest = buffer.partition(b"\x00")
    return answer.decode("utf-8"), rest


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("--host", default="127.0.0.1")
    parser.add_argument("--port", type=int, default=7000, help="CashDeskSettings.TcpPort of the kiosk")
    parser.add_argument("commands", nargs="+", help='e.g. GetStatus "StarveldeNix amount=10.00"')
    args = parser.parse_args()
    transaction_id, operation_id = str(uuid.uuid4()), str(uuid.uuid4())
    buffer = b""
    with socket.create_connection((args.host, args.port), timeout=30) as link:
        for command in args.commands:
            method, *pairs = command.split()
            params = dict(pair.split("=", 1) for pair in pairs)
            link.sendall(request(method, params, transaction_id, operation_id))
            answer, buffer = read_answer(link, buffer)
            print(answer, flush=True)


if __name__ == "__main__":
    main()
