"""Part of the stand-in AT reader (atreader.py): tag memory, registers, settings and the boot loader.

Answers, from the reader's state, the commands of RfidReader's tag memory, register and settings
jobs and its firmware update:
- tag memory: AT+R (the whole memory of the tag AT+S reports), AT+R,uid,block,count and
  AT+Read,uid,pos,len ("+DATA n:<raw>"), AT+Write,uid,pos,len (a CR, then len raw bytes),
  AT+Lock,uid,block (a locked block refuses writes);
- registers AT+TRREG,XX ("REG=XX VALUE=YY") and AT+TWREG,XX,YY,<word> (registers 00..1F); config
  registers AT+Config,n? ("+CONFIG n:XX") and AT+Config,n=XX[,<password>] (kept over a reset);
- HF power AT+P<n> (levels 1 and 2), LEDs AT+LED? ("+LED=<a digit per antenna>"), AT+LED,n?
  ("+LED,n=s") and AT+LED,n=s (states 0..2), the buzzer ATS <ms>, and the reset ATZ<ms>, which
  brings back the power-on settings;
- the boot loader: a lone J (0x18) starts a firmware update. Each packet is J, up to four bytes as
  4B5B-coded nibbles (low nibble first, the slot number 0..7 in the top three bits), then T (0x0D).
  The boot loader asks for a packet with CAN (0x18), takes a good one with CR (0x0D) and asks for
  the next, asks again for a garbled one with NUL (0x00), and gives up with EOT (0x04) after three
  garbled packets in a row or when the image outgrows its flash (--flash bytes).
"""
import re

REGISTER_COUNT = 0x20
HF_POWER_LEVELS = (1, 2)
LED_STATES = (0, 1, 2)

J, T = 0x18, 0x0D
CAN, CR, EOT, NUL = b"\x18", b"\x0d", b"\x04", b"\x00"
# 4B5B data symbols for the nibbles 0..F
NIBBLE_OF_CODE = {code: nibble for nibble, code in enumerate(
    [0x1E, 0x09, 0x14, 0x15, 0x0A, 0x0B, 0x0E, 0x0F, 0x12, 0x13, 0x16, 0x17, 0x1A, 0x1B, 0x1C, 0x1D])}


def add_arguments(parser):
    parser.add_argument("--flash", type=int, default=65536, help="bytes of flash the boot loader takes")


class MemorySettingsUpdate:
    """Mixin of AtReader; init_memory_settings_update is called from its constructor."""

    COMMANDS = [
        (r"AT\+R", "read_whole_memory"),
        (r"AT\+R,([0-9A-Fa-f]+),(\d+),(\d+)", "read_blocks"),
        (r"AT\+Read,([0-9A-Fa-f]+),(\d+),(\d+)", "read_bytes"),
        (r"AT\+Write,([0-9A-Fa-f]+),(\d+),(\d+)", "write_bytes"),
        (r"AT\+Lock,([0-9A-Fa-f]+),(\d+)", "lock_block"),
        (r"AT\+TRREG,([0-9A-F]{2})", "read_register"),
        (r"AT\+TWREG,([0-9A-F]{2}),([0-9A-F]{2}),\w+", "write_register"),
        (r"AT\+Config,(\d+)\?", "read_config_register"),
        (r"AT\+Config,(\d+)=([0-9A-F]{2})(?:,\w+)?", "write_config_register"),
        (r"AT\+P(\d+)", "set_hf_power"),
        (r"AT\+LED\?", "get_all_leds"),
        (r"AT\+LED,(\d+)\?", "get_led"),
        (r"AT\+LED,(\d+)=(\d+)", "set_led"),
        (r"ATS (\d+)", "play_sound"),
        (r"ATZ(\d*)", "reset"),
    ]

    def init_memory_settings_update(self, args):
        self.flash = args.flash
        self.image = bytearray()
        self.registers = bytearray(REGISTER_COUNT)
        self.config_registers = bytearray(256)
        self.locked_blocks = {}  # uid -> locked block numbers
        self.hf_power = HF_POWER_LEVELS[-1]
        self.leds = [0] * self.antenna_count

    # ---------- tag memory
    def memory_answer(self, data):
        return ["+DATA %d:%s" % (len(data), data.decode("latin-1")), "OK"]

    def read_whole_memory(self, m):
        if not self.tags:
            return ["ERROR"]
        return self.memory_answer(next(iter(self.tags.values())).memory)

    def read_blocks(self, m):
        tag, block, count = self.tags.get(m.group(1)), int(m.group(2)), int(m.group(3))
        if tag is None or count < 1 or block + count > tag.blocks:
            return ["ERROR"]
        return self.memory_answer(tag.memory[block * tag.block_size:(block + count) * tag.block_size])

    def read_bytes(self, m):
        tag, position, length = self.tags.get(m.group(1)), int(m.group(2)), int(m.group(3))
        if tag is None or length < 1 or position + length > len(tag.memory):
            return ["ERROR"]
        return self.memory_answer(tag.memory[position:position + length])

    def write_bytes(self, m):
        tag, position, length = self.tags.get(m.group(1)), int(m.group(2)), int(m.group(3))
        data = self.take_raw(length)
        if tag is None or position + length > len(tag.memory):
            return ["ERROR"]
        blocks = range(position // tag.block_size, (position + length - 1) // tag.block_size + 1)
        if any(block in self.locked_blocks.get(tag.uid, ()) for block in blocks):
            return ["ERROR"]
        tag.memory[position:position + length] = data
        return ["OK"]

    def lock_block(self, m):
        tag, block = self.tags.get(m.group(1)), int(m.group(2))
        if tag is None or block >= tag.blocks:
            return ["ERROR"]
        self.locked_blocks.setdefault(tag.uid, set()).add(block)
        return ["OK"]

    def take_raw(self, length):
        """The length raw bytes that follow a command line (they may hold line ends)."""
        while len(self.port.buffer) < length:
            self.port.buffer += self.port.read()
        data, self.port.buffer = self.port.buffer[:length], self.port.buffer[length:]
        return data

    # ---------- registers
    def read_register(self, m):
        register = int(m.group(1), 16)
        if register >= REGISTER_COUNT:
            return ["ERROR"]
        return ["REG=%02X VALUE=%02X" % (register, self.registers[register]), "OK"]

    def write_register(self, m):
        register = int(m.group(1), 16)
        if register >= REGISTER_COUNT:
            return ["ERROR"]
        self.registers[register] = int(m.group(2), 16)
        return ["OK"]

    def read_config_register(self, m):
        register = int(m.group(1))
        if register > 255:
            return ["ERROR"]
        return ["+CONFIG %d:%02X" % (register, self.config_registers[register]), "OK"]

    def write_config_register(self, m):
        register = int(m.group(1))
        if register > 255:
            return ["ERROR"]
        self.config_registers[register] = int(m.group(2), 16)
        return ["OK"]

    # ---------- settings
    def set_hf_power(self, m):
        if int(m.group(1)) not in HF_POWER_LEVELS:
            return ["ERROR"]
        self.hf_power = int(m.group(1))
        return ["OK"]

    def get_all_leds(self, m):
        return ["+LED=" + "".join(str(state) for state in self.leds), "OK"]

    def get_led(self, m):
        antenna = int(m.group(1))
        if not 1 <= antenna <= len(self.leds):
            return ["ERROR"]
        return ["+LED,%d=%d" % (antenna, self.leds[antenna - 1]), "OK"]

    def set_led(self, m):
        antenna, state = int(m.group(1)), int(m.group(2))
        if not 1 <= antenna <= len(self.leds) or state not in LED_STATES:
            return ["ERROR"]
        self.leds[antenna - 1] = state
        return ["OK"]

    def play_sound(self, m):
        return ["OK"]

    def reset(self, m):
        """Back to the power-on settings; registers and LEDs cleared, config registers kept."""
        self.active_antenna, self.scan, self.hf_field = 1, None, 1
        self.hf_power = HF_POWER_LEVELS[-1]
        self.registers = bytearray(REGISTER_COUNT)
        self.leds = [0] * self.antenna_count
        return ["OK"]

    # ---------- the line loop with the boot loader
    def at_lines(self, port):
        """The command lines the program sends; a lone J before a line starts the boot loader."""
        while True:
            for i, ch in enumerate(port.buffer):
                if ch == J and i == 0:
                    port.buffer = port.buffer[1:]
                    self.boot_loader(port)
                    break
                if ch in b"\r\n":
                    line, port.buffer = port.buffer[:i], port.buffer[i + 1:]
                    if line:
                        yield line.decode("latin-1")
                    break
            else:
                port.buffer += port.read()

    def boot_loader(self, port):
        self.image = bytearray()
        packet, garbled = None, 0
        port.write(CAN)
        while True:
            if not port.buffer:
                port.buffer += port.read()
                continue
            byte, port.buffer = port.buffer[0], port.buffer[1:]
            if byte == J:
                packet = bytearray()
            elif packet is None:
                continue
            elif byte != T:
                packet.append(byte)
            else:
                data, packet = decode_packet(packet), None
                if data is None:
                    garbled += 1
                    if garbled >= 3:
                        port.write(EOT)
                        return
                    port.write(NUL)
                elif len(self.image) + len(data) > self.flash:
                    port.write(EOT)
                    return
                else:
                    garbled = 0
                    self.image += data
                    port.write(CR)
                    port.write(CAN)


def decode_packet(packet):
    """The firmware bytes of a packet, or None when it is garbled."""
    if not 2 <= len(packet) <= 8 or len(packet) % 2:
        return None
    nibbles = []
    for slot, byte in enumerate(packet):
        if byte >> 5 != slot or (byte & 0x1F) not in NIBBLE_OF_CODE:
            return None
        nibbles.append(NIBBLE_OF_CODE[byte & 0x1F])
    return bytes(nibbles[i] | nibbles[i + 1] << 4 for i in range(0, len(nibbles), 2))
