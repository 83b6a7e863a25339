#!/usr/bin/env python3
"""Stand-in for the devices that CydaRel drives, which these machines lack: the handheld UHF
RFID reader (mode usb) and the two Bluetooth receivers that the code knows, one that answers
to AT+SCAN (mode ble) and an HM-10 module (mode hm10). Not the real devices: it opens a
pseudo-terminal, prints its port as its first line, then speaks the device's side on it and
prints each command it takes, until it is stopped or its stdin closes. On stdin, a line
`press` or `release` is the reader's trigger.

  reader_device.py usb [--battery N] [--rssi DBM] EPC[:RSSI] ...   tags in the reader's field
  reader_device.py ble|hm10 [--rssi DBM] MAC[=NAME] ...              readers near the receiver
"""
import argparse
import os
import select
import sys
import threading
import time
import tty

ACKED = (0x20, 0x10, 0x60, 0x61, 0x62, 0x63, 0x64, 0x65)


def frame(cmd, data):
    body = bytes([cmd, 0x01, len(data)]) + bytes(data)
    return b"\x6b\x68" + body + bytes([sum(body) & 0xFF]) + b"\xb6\x16"


class Reader:
    """The handheld reader: frames 6B 68 cmd 01 len data checksum B6 16, both ways."""

    def __init__(self, port, args):
        self.port, self.lock, self.buf = port, threading.Lock(), bytearray()
        self.battery, self.power, self.sound, self.mode = args.battery, 25, 0x06, "RFID"
        self.field = []
        for tag in args.items:
            epc, _, rssi = tag.partition(":")
            self.field.append((epc.upper(), round(float(rssi or args.rssi) * 10)))
        self.read, self.inventory = {}, False

    def send(self, cmd, data):
        with self.lock:
            os.write(self.port, frame(cmd, data))

    def send_tag(self, epc, rssi):
        self.send(0x40, bytes.fromhex(epc) + (rssi & 0xFFFF).to_bytes(2, "big"))

    def take(self, data):
        self.buf += data
        while True:
            start = self.buf.find(b"\x6b\x68")
            del self.buf[:start if start >= 0 else max(len(self.buf) - 1, 0)]
            if start < 0 or len(self.buf) < 5 or len(self.buf) < self.buf[4] + 8:
                return
            size = self.buf[4] + 8
            self.command(self.buf[2], bytes(self.buf[5:size - 3]), self.buf[size - 3] == sum(self.buf[2:size - 3]) & 0xFF)
            del self.buf[:size]

    def command(self, cmd, data, ok):
        if not ok and cmd not in ACKED:
            print("bad checksum, cmd %02X" % cmd)
            return
        if cmd == 0x02:
            print("battery %d" % self.battery)
            self.send(0x02, [self.battery])
        elif cmd == 0xFF:
            print("version 1.3")
            self.send(0xFF, [0x00, 1, 3])
        elif cmd == 0x21:
            print("power? %d" % self.power)
            self.send(0x21, [self.power])
        elif cmd == 0x11:
            print("sound? %s" % ("on" if self.sound == 0x06 else "off"))
            self.send(0x11, [self.sound])
        elif cmd == 0x30:
            self.mode = {0x01: "RFID", 0x02: "BARCODE"}.get(data[0], self.mode)
            print("mode %s" % self.mode)
        elif cmd == 0x32 and data[0] == 0x01 and not self.inventory:
            print("inventory start")
            self.inventory = True
            threading.Thread(target=self.scan, daemon=True).start()
        elif cmd == 0x32 and data[0] == 0x02:
            print("inventory stop")
            self.inventory = False
        elif cmd == 0x40:
            print("stored tags %d" % len(self.read))
            for epc, rssi in list(self.read.items()):
                self.send_tag(epc, rssi)
            self.send(0x40, [0x00])
        elif cmd == 0x03:
            print("display %d" % int.from_bytes(data[:2], "big"))
        elif cmd in ACKED:
            if ok and cmd == 0x20:
                self.power = data[0]
                print("power %d" % self.power)
            elif ok and cmd == 0x10:
                self.sound = data[0]
                print("sound %s" % ("on" if self.sound == 0x06 else "off"))
            elif cmd == 0x60:
                print("logo start")
            elif cmd == 0x61:
                print("logo chunk %d (%d bytes)" % (data[0], len(data) - 1))
            elif cmd == 0x62:
                print("bluetooth name %02X %s" % (data[0], data[1:].decode()))
            elif cmd == 0x63:
                print("buzzer %s" % ("continued" if data[0] == 0xAA else "once"))
            elif cmd == 0x64:
                print("display name %s" % ("2" if data[0] == 0xAA else "4"))
            elif cmd == 0x65:
                print("restart")
            self.send(cmd, [0x01 if ok else 0x00])

    def scan(self):
        while self.inventory:
            for epc, rssi in self.field:
                self.read[epc] = rssi
                self.send_tag(epc, rssi)
            time.sleep(0.2)

    def key(self, line):
        if line in ("press", "release"):
            print("trigger %s" % line)
            self.send(0x33, [0x01 if line == "press" else 0x02])


class Receiver:
    """A Bluetooth receiver: AT commands, each reply a line of its own, ending in CR LF."""

    def __init__(self, port, args):
        self.port, self.hm10, self.buf = port, args.mode == "hm10", b""
        self.near = dict((mac, name or "Reader") for mac, _, name in (i.partition("=") for i in args.items))
        self.rssi, self.imme, self.role = "%04d" % int(args.rssi), 0, 0

    def reply(self, *lines):
        for line in lines:
            os.write(self.port, (line + "\r\n").encode())
            time.sleep(0.1)

    def take(self, data):
        # an HM-10 takes AT+CO0... without CR LF: a pause ends it
        self.buf += data
        while b"\r\n" in self.buf or (self.buf and not data):
            line, _, self.buf = self.buf.partition(b"\r\n")
            self.command(line.decode(errors="replace"))

    def command(self, text):
        print(text)
        if text == "AT+VERS?":
            self.reply("HMSoft V605" if self.hm10 else "BT-RECEIVER V2.1")
        elif not self.hm10 and text == "AT+SCAN?":
            self.reply("+SCAN:", *["%s %s" % item for item in self.near.items()], "SCAN END")
        elif not self.hm10 and text.startswith("AT+SCAN="):
            self.reply("OK" if text[8:] in self.near else "ERROR")
        elif self.hm10 and text in ("AT+IMME?", "AT+ROLE?"):
            self.reply("OK+Get:%d" % (self.imme if text == "AT+IMME?" else self.role))
        elif self.hm10 and text in ("AT+IMME1", "AT+ROLE1"):
            if text == "AT+IMME1":
                self.imme = 1
            else:
                self.role = 1
            self.reply("OK+Set:1")
        elif self.hm10 and text == "AT+RESET":
            self.reply("OK+RESET")
        elif self.hm10 and text == "AT+DISC?" and self.role == 1:
            found = []
            for mac, name in self.near.items():
                found += ["OK+DIS0:%sOK+RSSI:%s" % (mac, self.rssi), "OK+NAME:%s" % name]
            self.reply("OK+DISCS", *found, "OK+DISCE")
        elif self.hm10 and text.startswith("AT+CO0") and text[6:18] in self.near:
            self.reply("DATA-OK")

    def key(self, line):
        pass


def main():
    parser = argparse.ArgumentParser(description="Stand-in reader or Bluetooth receiver on a pseudo-terminal")
    parser.add_argument("mode", choices=["usb", "ble", "hm10"])
    parser.add_argument("items", nargs="*", help="usb: EPC[:RSSI] of each tag; ble, hm10: MAC[=NAME] of each reader")
    parser.add_argument("--battery", type=int, default=87)
    parser.add_argument("--rssi", type=float, default=-60.0)
    args = parser.parse_args()
    sys.stdout.reconfigure(line_buffering=True)
    port, terminal = os.openpty()
    tty.setraw(terminal)
    device = (Reader if args.mode == "usb" else Receiver)(port, args)
    print(os.ttyname(terminal))

    def serve():
        while True:
            ready = select.select([port], [], [], 0.15)[0]
            device.take(os.read(port, 4096) if ready else b"")

    threading.Thread(target=serve, daemon=True).start()
    for line in sys.stdin:
        device.key(line.strip())


if __name__ == "__main__":
    main()
