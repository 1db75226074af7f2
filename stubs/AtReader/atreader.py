"""Stand-in for an AT-protocol RFID reader (a device that can't be had here): a plain stand-in.

Opens a pseudo-terminal (stubs/ptyserial.py prints "PORT /dev/pts/N" first) and answers the AT
commands RfidReader sends, from its own state: reader information, antennas, scan mode, HF field,
ISO modes and the tags in its field with their memory. What is set is reported back. While a scan
mode is on, the tags in the field are reported as "+TAG=<uid>[,ANT=n][,RSSI=n][,TYPE=t][,TEMP=n]
[,DATA=raw]" lines, with the fields the scan mode asks for. Unknown commands answer ERROR.

Each command is a row of COMMANDS: a pattern and the method that answers it. Initial state comes
from the arguments (see main); --silent makes a reader that reads everything and never answers.
Tags enter and leave the field by lines on standard input: "add UID ANTENNA RSSI", "remove UID ANTENNA";
in a scan mode with ANT, a tag that leaves an antenna is reported as "-TAG=<uid>,ANT=n".
memory_settings_update.py adds the tag memory, register, settings and firmware update commands.
battery_log.py adds the battery, tag log, staged write, clock, display and ISO 14443A commands.
"""
import argparse
import os
import re
import sys
import threading

sys.path.insert(0, os.path.join(os.path.dirname(os.path.abspath(__file__)), ".."))
import ptyserial  # noqa: E402
import memory_settings_update  # noqa: E402
from battery_log import BatteryLog  # noqa: E402

# scan mode words in the order the reader reports them; numbered modes as the older firmware knows them
SCAN_WORDS = ["AC", "ANT", "RSSI", "DATA", "SHORT", "TYPE", "TEMPERATURE", "BEEP"]
SCAN_NUMBERS = {0: None, 1: [], 2: ["AC"], 3: ["ANT"], 4: ["AC", "ANT"], 5: ["RSSI"],
                6: ["AC", "RSSI"], 7: ["AC", "ANT", "RSSI"]}
ISO_WORDS = ["15", "14A", "14B"]


class Tag:
    def __init__(self, uid, blocks, block_size):
        self.uid = uid
        self.antennas = {}  # antenna number -> RSSI
        self.memory = bytearray(blocks * block_size)
        self.blocks = blocks
        self.block_size = block_size
        self.dsfid = 0
        self.afi = 0
        self.ic = 0
        self.type = "ISO15693" if len(uid) == 16 else "ISO14443A"  # 4-, 7- or 10-byte UIDs are ISO 14443A
        self.temperature = 0


class AtReader(memory_settings_update.MemorySettingsUpdate, BatteryLog):
    def __init__(self, args):
        self.port = None
        self.lock = threading.Lock()
        self.serial = args.serial
        self.firmware = args.firmware
        self.build = args.build
        self.date = args.date
        self.antenna_count = args.antennas
        self.active_antenna = 1
        self.scan = None  # None = off, else the list of scan words
        self.hf_field = 1
        self.hf_power = 0
        self.iso_modes = ["15"]
        self.tags = {}
        self.blocks = args.blocks
        self.block_size = args.block_size
        for sighting in args.tag:
            uid, antenna, rssi = sighting.split(":")
            tag = self.tags.setdefault(uid, Tag(uid, args.blocks, args.block_size))
            tag.antennas[int(antenna)] = int(rssi)
        self.init_memory_settings_update(args)
        self.setup_battery_log()

    # ---------- commands: (pattern, method); the method gets the match and returns the answer lines
    COMMANDS = [
        (r"ATI", "info"),
        (r"AT\+ANT\?", "get_antennas"),
        (r"AT\+ANT(\d+)", "set_antenna"),
        (r"AT\+SCAN\?", "get_scan"),
        (r"AT\+SCAN=(.*)", "set_scan"),
        (r"AT\+S", "system_information"),
        (r"AT\+([IA])", "inventory"),
        (r"AT\+RF\?", "get_hf_field"),
        (r"AT\+RF=([01])", "set_hf_field"),
        (r"AT\+ISOSEL\?", "get_iso_modes"),
        (r"AT\+ISOSEL=(.*)", "set_iso_modes"),
    ] + BatteryLog.COMMANDS

    def info(self, m):
        return ["S/N " + self.serial, "FW %s, Build %s, %s" % (self.firmware, self.build, self.date), "OK"]

    def get_antennas(self, m):
        return ["+ANT=%d/%d" % (self.active_antenna, self.antenna_count), "OK"]

    def set_antenna(self, m):
        number = int(m.group(1))
        if not 1 <= number <= self.antenna_count:
            return ["ERROR"]
        self.active_antenna = number
        return ["OK"]

    def get_scan(self, m):
        return ["+SCAN=" + ("OFF" if self.scan is None else ",".join(["ON"] + self.scan)), "OK"]

    def set_scan(self, m):
        value = m.group(1).strip()
        if value.isdigit():
            if int(value) not in SCAN_NUMBERS:
                return ["ERROR"]
            scan = SCAN_NUMBERS[int(value)]
        elif value == "OFF":
            scan = None
        else:
            words = value.split(",")
            if words[0] != "ON" or any(w not in SCAN_WORDS for w in words[1:]):
                return ["ERROR"]
            scan = [w for w in SCAN_WORDS if w in words[1:]]
        self.scan = scan
        return ["OK"] + self.scan_reports()

    def system_information(self, m):
        if not self.tags:
            return ["ERROR"]
        tag = next(iter(self.tags.values()))
        return ["+UID=%s BC=%d BS=%d DSFID=%d AFI=%d IC=%d" % (tag.uid, tag.blocks, tag.block_size, tag.dsfid, tag.afi, tag.ic), "OK"]

    def inventory(self, m):
        # without anticollision (AT+I) a tag is read only when it is alone in the field
        if m.group(1) == "I" and len(self.tags) != 1:
            return ["OK"]
        lines = []
        for tag in self.tags.values():
            for antenna, rssi in sorted(tag.antennas.items()):
                lines.append("UID=%s RSSI=%d/%d" % (tag.uid, rssi, antenna))
        return lines + ["OK"]

    def get_hf_field(self, m):
        return ["+RF=%d" % self.hf_field, "OK"]

    def set_hf_field(self, m):
        self.hf_field = int(m.group(1))
        return ["OK"]

    def get_iso_modes(self, m):
        return ["+ISOSEL=" + ",".join(self.iso_modes), "OK"]

    def set_iso_modes(self, m):
        modes = [w for w in m.group(1).split(",") if w]
        if any(w not in ISO_WORDS for w in modes):
            return ["ERROR"]
        self.iso_modes = [w for w in ISO_WORDS if w in modes]
        return ["OK"]

    # ---------- scan mode reports
    def scan_reports(self, tags=None, antenna=None):
        """Reports of the tags (all by default) at the antenna (all by default); none while scan is off."""
        if self.scan is None:
            return []
        lines = []
        for tag in (tags if tags is not None else self.tags.values()):
            sightings = sorted(tag.antennas.items()) if "ANT" in self.scan else [(None, max(tag.antennas.values()))]
            for number, rssi in sightings:
                if antenna is not None and number is not None and number != antenna:
                    continue
                line = "+TAG=" + tag.uid
                if number is not None:
                    line += ",ANT=%d" % number
                if "RSSI" in self.scan:
                    line += ",RSSI=%d" % rssi
                if "TYPE" in self.scan:
                    line += ",TYPE=" + tag.type
                if "TEMPERATURE" in self.scan:
                    line += ",TEMP=%d" % tag.temperature
                if "DATA" in self.scan:
                    line += ",DATA=" + tag.memory.decode("latin-1")
                lines.append(line)
        return lines

    # ---------- tags entering and leaving the field (standard input)
    def field(self, line):
        words = line.split()
        if len(words) == 4 and words[0] == "add":
            tag = self.tags.setdefault(words[1], Tag(words[1], self.blocks, self.block_size))
            tag.antennas[int(words[2])] = int(words[3])
            return self.scan_reports([tag], int(words[2]))
        if len(words) == 3 and words[0] == "remove" and words[1] in self.tags:
            tag = self.tags[words[1]]
            tag.antennas.pop(int(words[2]), None)
            if not tag.antennas:
                del self.tags[words[1]]
            if self.scan is None or ("ANT" not in self.scan and tag.antennas):
                return []
            return ["-TAG=" + tag.uid + (",ANT=" + words[2] if "ANT" in self.scan else "")]
        return []

    def watch_field(self):
        for line in sys.stdin:
            with self.lock:
                reports = self.field(line)
                self.log_reported(reports)
                for report in reports:
                    self.port.write(report + "\r\n")

    # ---------- the line loop
    def answer(self, line):
        for pattern, method in self.COMMANDS + memory_settings_update.MemorySettingsUpdate.COMMANDS:
            m = re.fullmatch(pattern, line)
            if m:
                return getattr(self, method)(m)
        return ["ERROR"]

    def run(self, port):
        self.port = port
        threading.Thread(target=self.watch_field, daemon=True).start()
        for line in self.at_lines(port):
            with self.lock:
                answers = self.answer(line.strip())
                self.log_reported(answers)
                for answer in answers:
                    port.write(answer + "\r\n")


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("--serial", default="10001")
    parser.add_argument("--firmware", default="2.07")
    parser.add_argument("--build", default="1")
    parser.add_argument("--date", default="2014-01-01")
    parser.add_argument("--antennas", type=int, default=1)
    parser.add_argument("--tag", action="append", default=[], metavar="UID:ANTENNA:RSSI",
                        help="a tag in the field at that antenna; repeat for more tags or antennas")
    parser.add_argument("--blocks", type=int, default=8)
    parser.add_argument("--block-size", type=int, default=4)
    parser.add_argument("--silent", action="store_true", help="never answer")
    memory_settings_update.add_arguments(parser)
    args = parser.parse_args()
    reader = AtReader(args)
    if args.silent:
        ptyserial.main(lambda port: [None for _ in port.lines()])
    else:
        ptyserial.main(reader.run)


if __name__ == "__main__":
    main()
