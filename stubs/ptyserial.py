"""Shared helper for the stand-in serial devices in stubs/ (not a device itself).

Opens a pseudo-terminal, prints the name of its serial side on the first line of stdout
("PORT /dev/pts/N"), and hands the device the bytes the program writes, line by line or raw.
.NET's SerialPort opens the printed name like any serial port (DtrEnable/RtsEnable left off).
"""
import os
import select
import sys
import tty


class PtySerial:
    def __init__(self):
        self.master, self.slave = os.openpty()
        tty.setraw(self.slave)
        self.name = os.ttyname(self.slave)
        self.buffer = b""

    def announce(self):
        print("PORT " + self.name, flush=True)

    def write(self, data):
        if isinstance(data, str):
            data = data.encode("latin-1")
        os.write(self.master, data)

    def read(self, timeout=None):
        """Bytes written by the program, or b"" when nothing came within timeout seconds."""
        ready, _, _ = select.select([self.master], [], [], timeout)
        if not ready:
            return b""
        try:
            return os.read(self.master, 4096)
        except OSError:
            return b""

    def lines(self, terminators=b"\r\n"):
        """Yields each line the program sends (without its end), forever."""
        while True:
            for i, ch in enumerate(self.buffer):
                if ch in terminators:
                    line, self.buffer = self.buffer[:i], self.buffer[i + 1:]
                    if line:
                        yield line.decode("latin-1")
                    break
            else:
                self.buffer += self.read()


def main(device):
    """Runs device(port) until the process is killed."""
    port = PtySerial()
    port.announce()
    try:
        device(port)
    except KeyboardInterrupt:
        pass
    sys.exit(0)
