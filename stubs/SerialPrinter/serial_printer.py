#!/usr/bin/env python3
"""Stand-in for a serial receipt printer (ESC/POS style), for runs and tests without the device.

It opens a pseudo-terminal and links its device to the given path, the port name the kiosk's
printer settings point at. Every byte the program sends (text in the printer's code page,
commands, raster images) is appended to the output file, so a printed receipt can be read back.
It answers the status queries the drivers send: DLE EOT n (real-time status: online, cover
closed, paper present, no error), DLE EOT 20 (the six-byte full status), and GS I n (printer
id, type, firmware; n >= 0x41 gets a "_text NUL" block). The program's DTR/RTS need
libptymodem.so (ptymodem.c beside this file) preloaded into it.

Usage: serial_printer.py LINK OUTPUT [--model-id 0x20] [--firmware 1.00]
"""
import argparse
import os
import select
import tty


def answers(data, model_id, firmware):
    """Yields the reply to each status query found in data."""
    i = 0
    while i + 2 < len(data):
        a, b, n = data[i], data[i + 1], data[i + 2]
        if a == 0x10 and b == 0x04:
            yield bytes([0x10, 0x0F, 0, 0, 0, 0]) if n == 0x14 else b"\x12"
            i += 3
        elif a == 0x1D and b == 0x49:
            if n >= 0x41:
                yield b"_" + (firmware if n == 0x41 else "STAND-IN").encode() + b"\x00"
            else:
                yield bytes([{1: model_id, 2: 0x02, 3: 0x01}.get(n, 0)])
            i += 3
        else:
            i += 1


def main():
    parser = argparse.ArgumentParser()
    parser.add_argument("link")
    parser.add_argument("output")
    parser.add_argument("--model-id", type=lambda s: int(s, 0), default=0x20)
    parser.add_argument("--firmware", default="1.00")
    args = parser.parse_args()

    master, slave = os.openpty()
    tty.setraw(slave)
    if os.path.lexists(args.link):
        os.remove(args.link)
    os.symlink(os.ttyname(slave), args.link)
    tail = b""
    with open(args.output, "ab", buffering=0) as out:
        while True:
            select.select([master], [], [])
            data = os.read(master, 4096)
            out.write(data)
            # A query split across two reads is completed by keeping the last two bytes.
            chunk = tail + data
            for reply in answers(chunk, args.model_id, args.firmware):
                os.write(master, reply)
            tail = chunk[-2:] if chunk[-2:-1] in (b"\x10", b"\x1d") or chunk[-1:] in (b"\x10", b"\x1d") else b""


if __name__ == "__main__":
    main()
