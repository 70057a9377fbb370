#!/usr/bin/env python3
"""Analyzer stand-in, not the device: a plain replacement for a BC-6000, BC-7000 or BC-8000
battery analyzer so that BCReport can run here without one.

It opens a pseudo-terminal, links its slave at a path that Mono's SerialPort.GetPortNames()
lists and whose name holds "COM" (default /dev/ttyUSB_COM9), and answers the analyzer's serial
protocol (38400 8N1, ASCII, every reply ending CR LF BEL) from its own state: a clock, a serial
number, a clock calibration, one test log and a DDR log. It prints "ready <path>" once the
port is there, then every command it gets. Mono needs stubs/ptyshim.c preloaded to open it.
"""
import argparse
import datetime
import os
import pty
import signal
import sys
import time
import tty

FIRMWARE = {  # model: (build date, version)
    "BC-6000": ("Jun_22_2021", "V1.19-20210622"),
    "BC-7000": ("Mar_05_2024", "V1.21-20230116"),
    "BC-8000": ("Mar_05_2024", "V1.8.1-20200827"),
}
EEPROM_SIZE = 0x4000
DDR_TIMES = 0x0044
DDR_BASE = 0x0100
DDR_RECORD_SIZE = 8


def modbus_crc(data):
    crc = 0xFFFF
    for byte in data:
        crc ^= byte
        for _ in range(8):
            crc = (crc >> 1) ^ 0xA001 if crc & 1 else crc >> 1
    return crc


def weekday(t):
    return "%02d" % (t.isoweekday() % 7)


def bcd_time(t):
    """YYMMDDWWHHMMSS as 7 BCD bytes."""
    return bytes.fromhex(t.strftime("%y%m%d") + weekday(t) + t.strftime("%H%M%S"))


def low_high(word):
    return [word & 0xFF, word >> 8]


class Analyzer:
    def __init__(self, options):
        self.model = options.model
        self.serial = options.serial
        self.no_rtc = options.no_rtc
        self.busy = options.busy
        self.refused = options.refuse
        self.calibration = "0"
        # a unit whose clock has drifted a day behind the PC
        self.set_clock(datetime.datetime.now().replace(microsecond=0) - datetime.timedelta(days=1))
        self.test_start = self.clock() - datetime.timedelta(hours=2)
        bc6000 = self.model == "BC-6000"
        # 12.80 V falling: counts of 0.05 V on the BC-6000, of 0.01 V on the others
        self.samples = [(256 - i // 5) if bc6000 else (1280 - i) for i in range(options.samples)]
        self.next_sample = 0
        self.settings = dict(maxed=4, opermode=2, multiplier=4, generation=3, modetime=0x0018, minhrs=0x00F0)
        self.ddr_records = options.ddr
        self.eeprom = self.ddr_image()

    def set_clock(self, when):
        self.clock_base, self.clock_set_at = when, time.monotonic()

    def clock(self):
        return self.clock_base + datetime.timedelta(seconds=int(time.monotonic() - self.clock_set_at))

    def identification(self):
        built, version = FIRMWARE[self.model]
        options = " 20230912[noSeikoRTC]" if self.no_rtc else ""
        unit_type = "v" + version[1:] + ("t" if self.busy else "")
        return "%s,%s %s%s,%s,30Hx" % (built, self.model, version, options, unit_type)

    def test_record(self):
        """SSSSSS|00,CH,CL,FF,MO,DA,YR,HR,MI,VV,AH,AL,PH,PL,TH,TL,EH,EL,MAP,PCT"""
        bc6000 = self.model == "BC-6000"
        amps = 25 if bc6000 else 250            # 25 A: whole amps on the BC-6000, tenths on the others
        end_point = 210 if bc6000 else 1050     # 10.50 V in volt counts
        tenths_of_minutes = len(self.samples) * 15 // 6
        words = [amps, 923, tenths_of_minutes, end_point]
        head = [0x00] + [int(f, 16) for f in self.test_start.strftime("%m %d %y %H %M").split()] + [12]
        crc = modbus_crc(head + [b for w in words for b in low_high(w)])
        fields = [crc >> 8, crc & 0xFF] + head + [b for w in words for b in reversed(low_high(w))] + [3]
        return self.serial + "|00," + ",".join("%02X" % b for b in fields) + ",85"

    def ddr_image(self):
        image = bytearray(b"\xff" * EEPROM_SIZE)
        end = self.clock()
        start = end - datetime.timedelta(minutes=self.ddr_records)
        image[DDR_TIMES:DDR_TIMES + 16] = bcd_time(start) + b"\0" + bcd_time(end) + b"\0"
        last, middle = self.ddr_records - 1, self.ddr_records // 2
        for i in range(self.ddr_records):
            # 0 START, 1 DDR1, 2 DDR1 END, 3 DDR2, 4 DONE
            flag = 0 if i == 0 else 4 if i == last else 1 if i < middle else 2 if i == middle else 3
            amps = 0 if i == 0 else 250
            record = [0xA5, flag] + low_high(i * 10) + low_high(1150 + 10 * i) + low_high(amps)
            address = DDR_BASE + i * DDR_RECORD_SIZE
            image[address:address + DDR_RECORD_SIZE] = bytes(record)
        return image

    def answer(self, command):
        if command == "":
            return ""
        if any(command.startswith(refused) for refused in self.refused):
            return "?"
        if command == "?dorvorix":
            return self.identification()
        if command.startswith("tparky"):
            stamp = command[6:]
            if stamp == "0" * 12:
                self.samples = []
            else:
                self.set_clock(datetime.datetime.strptime(stamp, "%m%d%y%H%M%S"))
            return "k"
        if command == "T":
            now = self.clock()
            return now.strftime("%m%d%y%H%M%S") + weekday(now)
        if command.startswith("sparky"):
            self.serial = command[6:]
            return "k"
        if command.startswith("zparky"):
            self.calibration = command[6:]
            return "k"
        if command == "Z":
            return self.calibration
        if command == "r0":
            return self.test_record()
        if command == "d":
            self.next_sample = 0
            return str(len(self.samples))
        if command == "D":
            packet = self.samples[self.next_sample:self.next_sample + 16]
            self.next_sample += len(packet)
            return ",".join(str(s) for s in packet)
        if command == "e":
            return "%(maxed)d,%(opermode)d,%(multiplier)d,%(generation)03d,%(modetime)04X,%(minhrs)04X" % self.settings
        if command == "Q?":
            version = 1 if self.ddr_records else 255
            return "%d,%d,%d,%d" % (version, max(self.ddr_records - 1, 0), DDR_RECORD_SIZE, DDR_BASE)
        if command.startswith("QR"):
            address, length, block = int(command[2:6], 16), int(command[6:10], 16), int(command[10:12], 16)
            data = self.eeprom[address:address + length]
            return "".join("$" + data[i:i + block].hex().upper() + "\r" for i in range(0, len(data), block))
        return "?"


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("--port", default="/dev/ttyUSB_COM9", help="path to link the port at")
    parser.add_argument("--model", choices=sorted(FIRMWARE), default="BC-8000")
    parser.add_argument("--serial", default="123456", help="6-character unit serial number")
    parser.add_argument("--samples", type=int, default=40, help="samples in the test log")
    parser.add_argument("--no-rtc", action="store_true", help="a unit without the clock chip")
    parser.add_argument("--busy", action="store_true", help="a unit in the middle of a test")
    parser.add_argument("--ddr", type=int, default=10, help="records in the DDR log")
    parser.add_argument("--refuse", action="append", default=[], metavar="COMMAND",
                        help="answer commands that start with COMMAND as unknown (repeatable)")
    options = parser.parse_args()
    unit = Analyzer(options)

    master, slave = pty.openpty()
    tty.setraw(slave)  # kept open, so the app can close and reopen the port
    if os.path.lexists(options.port):
        os.remove(options.port)
    os.symlink(os.ttyname(slave), options.port)

    def stop(*_):
        if os.path.islink(options.port) and os.readlink(options.port) == os.ttyname(slave):
            os.remove(options.port)
        sys.exit(0)

    signal.signal(signal.SIGTERM, stop)
    signal.signal(signal.SIGINT, stop)
    print("ready", options.port, flush=True)

    line = b""
    while True:
        for byte in os.read(master, 1024):
            if byte != 13:
                line += bytes([byte])
                continue
            command = line.decode("ascii", "replace")
            line = b""
            print(command, flush=True)
            reply = (unit.answer(command) + "\r\n\a").encode("ascii")
            while reply:
                reply = reply[os.write(master, reply):]


if __name__ == "__main__":
    main()
