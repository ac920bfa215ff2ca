#!/usr/bin/env python3
"""A GSM modem stand-in (a device) for ModemManager: answers AT commands on a unix socket, the form
ModemManager gives the ports of a virtual modem (its Test.SetProfile, with ModemManager run with
--test-enable; a port's name is the socket's path, relative to ModemManager's folder). One modem
with a SIM that needs no PIN, text in IRA (ASCII), registered at home while its radio is on. Its
answers come from its own state: echo, radio (functional mode), operator format, registration
report modes; its operator answers the USSD codes of balance and own number, and no others. A
command it does not know gets ERROR.

    at_modem.py SOCKET_PATH
"""
import os
import re
import socket
import sys
import threading

IDENTITY = {
    "+CGMI": "Galdelin Test Modems", "+GMI": "Galdelin Test Modems",
    "+CGMM": "GT-100", "+GMM": "GT-100",
    "+CGMR": "GT100_1.0.7", "+GMR": "GT100_1.0.7",
    "+CGSN": "356938035643809", "+GSN": "356938035643809",
    "+CIMI": "255019876543210",
    "+GCAP": "+GCAP: +CGSM",
    "+CPIN?": "+CPIN: READY",
}
OPERATOR_CODE, OPERATOR_NAME = "25501", "Kiosk Mobile"
# the operator's USSD services: balance and own number (its other codes are not supported)
USSD = {"*101#": "Balance 42.50 UAH", "*161#": "Your number +380671234567"}


class Modem:
    def __init__(self):
        self.echo = True
        self.radio = 1
        self.operator_format = 0
        self.report = {"CREG": 0, "CGREG": 0, "CEREG": 0}

    def answer(self, command):
        """The lines that answer one command line (without its AT), the last OK or ERROR."""
        up = command.upper()
        if re.fullmatch(r"([EVQXZ]\d?|&[CDFK]\d?|S\d+=\d+| )*", up):
            for echo in re.findall(r"E(\d)", up):
                self.echo = echo == "1"
            return ["OK"]
        if up in IDENTITY:
            return [IDENTITY[up], "OK"]
        if up == "+CFUN?":
            return ["+CFUN: %d" % self.radio, "OK"]
        if m := re.fullmatch(r"\+CFUN=([014])(,[01])?", up):
            self.radio = int(m.group(1))
            return ["OK"]
        if m := re.fullmatch(r"\+(CREG|CGREG|CEREG)(\?|=([0-2]))", up):
            if m.group(3) is not None:
                self.report[m.group(1)] = int(m.group(3))
                return ["OK"]
            return ["+%s: %d,%d" % (m.group(1), self.report[m.group(1)], 1 if self.radio == 1 else 0), "OK"]
        if up == "+COPS?":
            if self.radio != 1:
                return ["+COPS: 0", "OK"]
            name = OPERATOR_CODE if self.operator_format == 2 else OPERATOR_NAME
            return ['+COPS: 0,%d,"%s",2' % (self.operator_format, name), "OK"]
        if m := re.fullmatch(r"\+COPS=([0-3])(,([0-2]))?", up):
            if m.group(1) == "3" and m.group(3) is not None:
                self.operator_format = int(m.group(3))
            return ["OK"] if m.group(1) in ("0", "3") else ["ERROR"]
        if up == "+CSQ":
            return ["+CSQ: %d,99" % (21 if self.radio == 1 else 99), "OK"]
        if up == "+CMEE=1":
            return ["OK"]
        if up == "+CSCS=?":
            return ['+CSCS: ("IRA")', "OK"]
        if up in ("+CSCS?", '+CSCS="IRA"'):
            return ['+CSCS: "IRA"', "OK"] if up == "+CSCS?" else ["OK"]
        if up == "+CUSD=?":
            return ["+CUSD: (0-2)", "OK"]
        if up in ("+CUSD=1", "+CUSD=2"):
            return ["OK"]
        if m := re.fullmatch(r'\+CUSD=1,"([0-9A-F]*)",15', up):
            # the request and the answer are hex of the text (IRA, the characters of ASCII)
            answer = USSD.get(bytes.fromhex(m.group(1)).decode("ascii"))
            if answer is None or self.radio != 1:
                return ["OK", "+CUSD: 4"]
            return ["OK", '+CUSD: 0,"%s",15' % answer.encode("ascii").hex().upper()]
        return ["ERROR"]


def serve(connection, modem):
    pending = b""
    while data := connection.recv(1024):
        pending += data
        while b"\r" in pending:
            line, pending = pending.split(b"\r", 1)
            text = line.decode("latin-1").strip()
            if not text:
                continue
            reply = text + "\r" if modem.echo else ""
            if text.upper().startswith("AT"):
                reply += "".join("\r\n%s\r\n" % answer for answer in modem.answer(text[2:].strip()))
            connection.sendall(reply.encode("latin-1"))


def main():
    path = sys.argv[1]
    if os.path.exists(path):
        os.unlink(path)
    server = socket.socket(socket.AF_UNIX, socket.SOCK_STREAM)
    server.bind(path)
    server.listen(4)
    modem = Modem()
    while True:
        connection, _ = server.accept()
        threading.Thread(target=serve, args=(connection, modem), daemon=True).start()


if __name__ == "__main__":
    main()
