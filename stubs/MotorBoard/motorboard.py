"""Stand-in for the DRV8811 stepper-motor board (reached over its FTDI COM port).

Reads the 5-byte frames the program sends, keeps the state they set and acknowledges each
frame with 00 00 01. After every frame it writes its state as JSON to the file named by its
first argument (if given), so a test can see what the board was sent. With --refuse-first it
answers the first frame after the opening one with 00 00 00, like a board refusing it.

Frames (byte 0 is the command):
  F1            open communication
  03 c f h l    motor controls: c = 01 disabled, 08 forward, 40/60/50/70 full/half/quarter/eighth
                step, 80 synchronous recirculation off; f = 40 when h, l carry the 12-bit current
  05 01 40 h l  set the 12-bit current
  0F ...        one pulse step
  15 ph pl sh sl  move s steps, period p
  12 ph pl a t  start running, period p, acceleration a, time base t
  13 ph pl a t  stop running
  14 ph pl a t  update period, acceleration and time base
"""
import json
import os
import sys

sys.path.insert(0, os.path.join(os.path.dirname(os.path.abspath(__file__)), ".."))
from ptyserial import main  # noqa: E402

STEP_MODES = {0x40: "Full", 0x60: "Half", 0x50: "Quarter", 0x70: "Eighth"}
ACK = bytes([0x00, 0x00, 0x01])


def apply(state, f):
    cmd = f[0]
    if cmd == 0xF1:
        state["connected"] = True
    elif cmd == 0x03:
        c = f[1]
        state["enabled"] = not c & 0x01
        state["direction"] = "Forward" if c & 0x08 else "Reverse"
        state["stepMode"] = STEP_MODES.get(c & 0x70)
        state["synchRecirculation"] = not c & 0x80
        if f[2] & 0x40:
            state["current"] = (f[3] & 0x0F) << 8 | f[4]
    elif cmd == 0x05:
        state["current"] = (f[3] & 0x0F) << 8 | f[4]
    elif cmd == 0x0F:
        state["position"] += 1 if state["direction"] == "Forward" else -1
    elif cmd == 0x15:
        steps = f[3] << 8 | f[4]
        state["period"] = f[1] << 8 | f[2]
        state["position"] += steps if state["direction"] == "Forward" else -steps
    elif cmd in (0x12, 0x13, 0x14):
        state["period"] = f[1] << 8 | f[2]
        state["accelerationRate"] = f[3]
        state["timeBase"] = f[4]
        if cmd != 0x14:
            state["running"] = cmd == 0x12
    state["frames"].append(f.hex())


def save(state, path):
    if path:
        with open(path + ".tmp", "w") as out:
            json.dump(state, out)
        os.replace(path + ".tmp", path)


def board(port):
    args = [arg for arg in sys.argv[1:] if not arg.startswith("--")]
    path = args[0] if args else None
    state = {"connected": False, "enabled": False, "direction": "Forward", "stepMode": "Full",
             "synchRecirculation": True, "current": 0, "running": False, "period": 0,
             "accelerationRate": 0, "timeBase": 0, "position": 0, "frames": []}
    save(state, path)
    data = b""
    while True:
        data += port.read()
        while len(data) >= 5:
            frame, data = data[:5], data[5:]
            apply(state, frame)
            save(state, path)
            if "--refuse-first" in sys.argv and len(state["frames"]) == 2:
                port.write(bytes(3))
            else:
                port.write(ACK)


if __name__ == "__main__":
    main(board)
