"""Stand-in for the Selretec dual-antenna reader (a serial reader; see SelretecReader.cs).

Keeps 16 config registers of 14 bytes each (power level in register 3 byte 2, output channels
in register 15 byte 1) and the tags in its antennas' fields: each line "UID:ANTENNA" on its standard
input puts a tag in a field, "-UID:ANTENNA" takes it out (reported once as -TAG=UID,ANTENNA).
Lines end in CR LF; numbers are two hex digits:
  ATI              -> "Selretec dual antenna reader", OK
  AT+CFG,rr?       -> +CFG=rr,<28 hex digits>       (ERROR for a register it does not have)
  AT+CFG,rr,bb=vv  -> sets byte bb of register rr, then answers like a read
  AT+RFRST         -> OK
  anything else    -> ERROR
Every 0.2 s it reports +TAG=UID,ANTENNA for each tag in a field.
"""
import os
import re
import sys
import threading
import time

sys.path.insert(0, os.path.join(os.path.dirname(os.path.abspath(__file__)), ".."))
from ptyserial import main  # noqa: E402

REPORT_INTERVAL = 0.2


def answer(registers, line):
    match = re.fullmatch(r"AT\+CFG,([0-9A-F]{2})(?:,([0-9A-F]{2})=([0-9A-F]{2})|\?)", line)
    if line == "ATI":
        return "Selretec dual antenna reader\r\nOK"
    if line == "AT+RFRST":
        return "OK"
    if not match or int(match.group(1), 16) not in registers:
        return "ERROR"
    register = registers[int(match.group(1), 16)]
    if match.group(2):
        index = int(match.group(2), 16)
        if index >= len(register):
            return "ERROR"
        register[index] = int(match.group(3), 16)
    return "+CFG=%s,%s" % (match.group(1), register.hex().upper())


def take_tags(port, tags):
    for line in sys.stdin:
        tag = line.strip().lstrip("-").split(":")
        if line.startswith("-"):
            tags.remove(tag)
            port.write("-TAG=%s,%s\r\n" % tuple(tag))
        else:
            tags.append(tag)


def device(port):
    registers = {n: bytearray(14) for n in range(16)}
    registers[3][2] = 8
    registers[15][1] = 2
    tags = []
    threading.Thread(target=take_tags, args=(port, tags), daemon=True).start()
    buffer = b""
    next_report = 0.0
    while True:
        now = time.monotonic()
        if now >= next_report:
            for uid, antenna in tags:
                port.write("+TAG=%s,%s\r\n" % (uid, antenna))
            next_report = now + REPORT_INTERVAL
        buffer += port.read(max(0.0, next_report - now))
        while b"\n" in buffer or b"\r" in buffer:
            line, buffer = re.split(rb"\r\n?|\n", buffer, maxsplit=1)
            line = line.decode("latin-1").strip()
            if line:
                port.write(answer(registers, line) + "\r\n")


if __name__ == "__main__":
    main(device)
