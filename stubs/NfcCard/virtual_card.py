#!/usr/bin/env python3
"""STAND-IN for a contactless bank card on an NFC reader (a device, not rebuilt).

It plays the card to Debian's vsmartcard virtual reader (package vsmartcard-vpcd, loaded by
pcscd): it connects to vpcd's port, which puts the card on the "Virtual PCD" reader, and answers
the reader's APDUs until it is stopped, which takes the card away again.

The card holds one payment application with the number and expiry it is given:
  --scheme visa        GET PROCESSING OPTIONS answers with track 2 data (tag 57);
  --scheme mastercard  GET PROCESSING OPTIONS answers with a file locator (tag 94) and the number
                       is in record 1 of SFI 1 (tags 5A, 5F24, 57).
Only SELECT of 2PAY.SYS.DDF01 and of the application, GET PROCESSING OPTIONS (whose data must
match the card's PDOL) and READ RECORD are answered; anything else gets a status word of error.

  python3 stubs/NfcCard/virtual_card.py --pan 4111111111111111 --expiry 2712
"""
import argparse
import calendar
import socket
import struct

PPSE = b"2PAY.SYS.DDF01"
AIDS = {"visa": bytes.fromhex("A0000000031010"), "mastercard": bytes.fromhex("A0000000041010")}
LABELS = {"visa": b"VISA CREDIT", "mastercard": b"MASTERCARD"}
# Terminal transaction qualifiers, amount, unpredictable number, currency code.
PDOL = bytes.fromhex("9F6604" "9F0206" "9F3704" "5F2A02")
PDOL_LENGTH = 4 + 6 + 4 + 2
ATR = bytes.fromhex("3B80800101")
OK, NOT_FOUND, WRONG_LENGTH, NO_RECORD, NOT_SUPPORTED = b"\x90\x00", b"\x6A\x82", b"\x67\x00", b"\x6A\x83", b"\x6D\x00"


def tlv(tag, value):
    length = len(value)
    encoded = bytes([length]) if length < 0x80 else bytes([0x81, length])
    return bytes.fromhex(tag) + encoded + value


def bcd(digits):
    return bytes.fromhex(digits + ("F" if len(digits) % 2 else ""))


class Card:
    def __init__(self, pan, expiry, scheme):
        self.scheme = scheme
        self.aid = AIDS[scheme]
        year, month = int(expiry[:2]), int(expiry[2:])
        last_day = calendar.monthrange(2000 + year, month)[1]
        self.track2 = bcd(f"{pan}D{expiry}2010000000000")
        self.pan = bcd(pan)
        self.expiry = bytes.fromhex(f"{expiry}{last_day:02d}")

    def answer(self, apdu):
        ins, p1, p2 = apdu[1], apdu[2], apdu[3]
        data = apdu[5:5 + apdu[4]] if len(apdu) > 5 else b""
        if ins == 0xA4 and p1 == 0x04:
            return self.select(data)
        if ins == 0xA8:
            return self.get_processing_options(data)
        if ins == 0xB2:
            return self.read_record(p1, p2 >> 3)
        return NOT_SUPPORTED

    def select(self, name):
        if name == PPSE:
            entry = tlv("61", tlv("4F", self.aid) + tlv("50", LABELS[self.scheme]) + tlv("87", b"\x01"))
            return tlv("6F", tlv("84", PPSE) + tlv("A5", tlv("BF0C", entry))) + OK
        if name == self.aid:
            return tlv("6F", tlv("84", self.aid) + tlv("A5", tlv("50", LABELS[self.scheme]) + tlv("9F38", PDOL))) + OK
        return NOT_FOUND

    def get_processing_options(self, data):
        if data[:2] != bytes([0x83, PDOL_LENGTH]) or len(data) != 2 + PDOL_LENGTH:
            return WRONG_LENGTH
        if self.scheme == "visa":
            return tlv("77", tlv("82", b"\x20\x00") + tlv("57", self.track2) + tlv("9F10", bytes.fromhex("06010A03A00000"))) + OK
        return tlv("77", tlv("82", b"\x19\x80") + tlv("94", bytes.fromhex("08010100"))) + OK

    def read_record(self, record, sfi):
        if self.scheme != "mastercard" or (sfi, record) != (1, 1):
            return NO_RECORD
        return tlv("70", tlv("57", self.track2) + tlv("5A", self.pan) + tlv("5F24", self.expiry)) + OK


def serve(card, host, port):
    with socket.create_connection((host, port)) as link:
        while True:
            header = link.recv(2, socket.MSG_WAITALL)
            if len(header) < 2:
                return
            (length,) = struct.unpack(">H", header)
            message = link.recv(length, socket.MSG_WAITALL)
            if length == 1:
                # Power off (0), power on (1) and reset (2) need no answer; 4 asks for the ATR.
                if message[0] == 4:
                    link.sendall(struct.pack(">H", len(ATR)) + ATR)
                continue
            reply = card.answer(message)
            link.sendall(struct.pack(">H", len(reply)) + reply)


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("--pan", required=True, help="card number, digits only")
    parser.add_argument("--expiry", required=True, help="expiry as YYMM")
    parser.add_argument("--scheme", choices=sorted(AIDS), default="visa")
    parser.add_argument("--host", default="127.0.0.1", help="where vpcd listens")
    parser.add_argument("--port", type=int, default=35963, help="vpcd's port (0x8C7B)")
    args = parser.parse_args()
    try:
        serve(Card(args.pan, args.expiry, args.scheme), args.host, args.port)
    except KeyboardInterrupt:
        pass


if __name__ == "__main__":
    main()
