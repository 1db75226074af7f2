"""Stand-in for the LF sensor reader RfidReaderTI_LF_MDR2 (a serial reader; see its class).

Answers each "MEAS" line with the humidity and temperature of the sensor in its field, given as
arguments (percent and degrees Celsius), "HUM=<h> TEMP=<t>"; with no arguments no sensor is in
the field and it answers "HUM=? TEMP=?". Lines end in CR LF; anything else gets ERROR.
"""
import os
import sys

sys.path.insert(0, os.path.join(os.path.dirname(os.path.abspath(__file__)), ".."))
from ptyserial import main  # noqa: E402


def device(port):
    sensor = sys.argv[1:3] if len(sys.argv) > 2 else ["?", "?"]
    for line in port.lines():
        if line.strip() == "MEAS":
            port.write("HUM=%s TEMP=%s\r\n" % (sensor[0], sensor[1]))
        else:
            port.write("ERROR\r\n")


if __name__ == "__main__":
    main(device)
