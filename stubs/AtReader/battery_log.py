"""Stand-in AT reader (stubs/AtReader), second part: a plain stand-in for the device, answering from
its own state the commands for the battery (charger and fuel gauge), the tag log in reader memory,
the staged write, the clock, the display, and ISO 14443A (select, transceive, reflect, challenge).

AtReader takes these rows into its COMMANDS and calls setup_battery_log() and log_reported().
ISO 14443A tags (UIDs of 4, 7 or 10 bytes) have 4-byte pages; they answer READ (30 page: 16 bytes
from that page on) and WRITE (A2 page 4 bytes: ACK 0A).
"""
import datetime
import os


class BatteryLog:
    BATTERY_FULL = 2000     # mAh
    READER_LOAD = 150       # mA the reader draws from its battery
    LOG_SIZE = 64           # entries the tag log holds
    DISPLAY_SIZE = 32       # characters

    COMMANDS = [
        (r"AT\+PC_CHRG_(EN|DE)", "set_charging"),
        (r"AT\+PC_CHRG_EN\?", "get_charging"),
        (r"AT\+PC_CHRG_USB=(0100|0500|0900|1500)", "set_usb_current"),
        (r"AT\+PC_FUEL_(VOLT|CAP|CUR|PERCENT|REMAIN_TIME)", "fuel_gauge"),
        (r"AT\+MEM_Write=(ON|OFF)", "set_log_state"),
        (r"AT\+MEM_Write\?", "get_log_state"),
        (r"AT\+MEM_Mode=([12])", "set_log_mode"),
        (r"AT\+MEM_Mode\?", "get_log_mode"),
        (r"AT\+MEM_Read,(\d+),(\d+)", "read_log"),
        (r"AT\+MEM_Clear", "clear_log"),
        (r"AT\+MEM\?", "get_log_size"),
        (r"AT\+Write_Prepare,Clear", "clear_prepared"),
        (r"AT\+Write_Prepare,(\d+),(\d+)", "set_prepared"),
        (r"AT\+Write_Prepare\?", "get_prepared"),
        (r"AT\+Write!", "write_prepared"),
        (r"AT\+TIME\?", "get_time"),
        (r"AT\+WriteDisplay=(.*)", "write_display"),
        (r"AT\+Select", "select"),
        (r"AT\+Deselect", "deselect"),
        (r"AT\+Transceive,((?:[0-9A-Fa-f]{2})+)", "transceive"),
        (r"AT\+REFLECT,(\d+),(\d+)=(.*)", "reflect"),
        (r"AT\+Challenge", "challenge"),
    ]

    def setup_battery_log(self):
        self.charging_enabled = False
        self.usb_current = 100
        self.battery_charge = 1200
        self.log_on = False
        self.log_mode = 1
        self.log = []
        self.prepared = None    # (position, bytes)
        self.display = ""
        self.selected = None

    # ---------- battery
    def charging(self):
        return self.charging_enabled and self.battery_charge < self.BATTERY_FULL

    def set_charging(self, m):
        self.charging_enabled = m.group(1) == "EN"
        return ["OK"]

    def get_charging(self, m):
        return ["+CHRG=%d/%d" % (self.charging_enabled, self.charging()), "OK"]

    def set_usb_current(self, m):
        self.usb_current = int(m.group(1))
        return ["OK"]

    def fuel_gauge(self, m):
        percent = self.battery_charge * 100 // self.BATTERY_FULL
        current = self.usb_current if self.charging() else -self.READER_LOAD
        if self.charging():
            minutes = (self.BATTERY_FULL - self.battery_charge) * 60 // current
        else:
            minutes = self.battery_charge * 60 // self.READER_LOAD
        value = {"VOLT": 3300 + 9 * percent, "CAP": self.battery_charge, "CUR": current,
                 "PERCENT": percent, "REMAIN_TIME": minutes}[m.group(1)]
        return ["+PC_FUEL_%s=%d" % (m.group(1), value), "OK"]

    # ---------- tag log: each tag the reader reports while the log is on
    def log_reported(self, lines):
        for line in lines:
            if self.log_on and (line.startswith("UID=") or line.startswith("+TAG=")):
                if len(self.log) >= self.LOG_SIZE:
                    if self.log_mode == 1:
                        continue
                    self.log.pop(0)
                uid = line.split("=")[1].split(" ")[0].split(",")[0]
                self.log.append(datetime.datetime.now().strftime("%Y-%m-%d %H:%M:%S") + "," + uid)

    def set_log_state(self, m):
        self.log_on = m.group(1) == "ON"
        return ["OK"]

    def get_log_state(self, m):
        return ["+MEM_Write=" + ("ON" if self.log_on else "OFF"), "OK"]

    def set_log_mode(self, m):
        self.log_mode = int(m.group(1))
        return ["OK"]

    def get_log_mode(self, m):
        return ["+MEMMODE=%d" % self.log_mode, "OK"]

    def read_log(self, m):
        index, count = int(m.group(1)), int(m.group(2))
        return ["+MEMENTRY,%d,%d:%s" % (i, len(self.log[i]), self.log[i])
                for i in range(index, min(index + count, len(self.log)))] + ["OK"]

    def clear_log(self, m):
        self.log = []
        return ["OK"]

    def get_log_size(self, m):
        return ["+MEM=%d/%d" % (len(self.log), self.LOG_SIZE), "OK"]

    # ---------- staged write: the header ends in a bare CR, the raw content follows
    def set_prepared(self, m):
        self.prepared = (int(m.group(1)), self.take_raw(int(m.group(2))))
        return ["OK"]

    def get_prepared(self, m):
        if self.prepared is None:
            return ["ERROR"]
        position, data = self.prepared
        return ["+PREPAREDDATA,%d,%d:%s" % (position, len(data), data.decode("latin-1")), "OK"]

    def clear_prepared(self, m):
        self.prepared = None
        return ["OK"]

    def write_prepared(self, m):
        """Writes the prepared content into the memory of each tag in the field."""
        if self.prepared is None or not self.tags or not self.hf_field:
            return ["ERROR"]
        position, data = self.prepared
        if any(position + len(data) > len(tag.memory) for tag in self.tags.values()):
            return ["ERROR"]
        for tag in self.tags.values():
            tag.memory[position:position + len(data)] = data
        return ["OK"]

    # ---------- clock and display
    def get_time(self, m):
        return ["+TIME=" + datetime.datetime.now().strftime("%Y-%m-%d %H:%M:%S"), "OK"]

    def write_display(self, m):
        if len(m.group(1)) > self.DISPLAY_SIZE:
            return ["ERROR"]
        self.display = m.group(1)
        return ["OK"]

    # ---------- ISO 14443A
    def select(self, m):
        tags = [tag for tag in self.tags.values() if tag.type == "ISO14443A"]
        if not tags or not self.hf_field:
            return ["ERROR"]
        self.selected = tags[0]
        return ["OK"]

    def deselect(self, m):
        self.selected = None
        return ["OK"]

    def transceive(self, m):
        data = bytes.fromhex(m.group(1))
        tag = self.selected
        if tag is None:
            return ["ERROR"]
        pages = len(tag.memory) // 4
        if data[0] == 0x30 and len(data) == 2 and data[1] < pages:
            answer = bytes(tag.memory[((data[1] + i // 4) % pages) * 4 + i % 4] for i in range(16))
        elif data[0] == 0xA2 and len(data) == 6 and data[1] < pages:
            tag.memory[data[1] * 4:data[1] * 4 + 4] = data[2:]
            answer = b"\x0A"
        else:
            return ["ERROR"]
        return ["+TRANSCEIVE=" + answer.hex().upper(), "OK"]

    def reflect(self, m):
        """A 14443A tag in the field sends the message back."""
        if not self.hf_field or not any(tag.type == "ISO14443A" for tag in self.tags.values()):
            return ["ERROR: no transponder"]
        return ["+REFLECT,0=" + m.group(3), "OK"]

    def challenge(self, m):
        return ["+CHALLENGE=" + os.urandom(8).hex().upper(), "OK"]
