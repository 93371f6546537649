#!/usr/bin/env python3
"""Stand-in for the multi-channel LED light controller (a device, not rebuilt here).

Listens on 127.0.0.1 at the port given on the command line and speaks the frame format of
the library: "c0" + letter + fields joined by "," + "\\r\\n". It prints each frame it gets,
keeps what SetLED (A, per channel), MultChParm (M, per trigger channel), SetParm (T) and the
network settings (I) set, answers ReadLED (B), ReadChange (D), ReadParm (N) and the version
query (V) from what it holds, and acknowledges any other frame with its letter and "OK".
With socat joining a pty to this port it also serves the serial rig.

Usage: python3 stubs/device_stub.py PORT
"""
import socketserver
import sys
import threading

VERSION = "LED-STUB 1.0"
lock = threading.Lock()
leds = {}      # channel -> [mode, AONMax, FLAMax, BrightAON, BrightFLA]
timings = {}   # trigger channel -> per light channel its times and masks fields
params = []
network = []


def answer(frame):
    letter, fields = frame[2:3], frame[3:].split(",") if len(frame) > 3 else []
    with lock:
        if letter == "A":
            leds[fields[0]] = fields[1:]
        elif letter == "M":
            timings[fields[0]] = fields[1:]
        elif letter == "T":
            params[:] = fields
        elif letter == "I":
            network[:] = fields
            print("network settings: " + ", ".join(network), flush=True)
        elif letter == "B":
            return "c0B" + ",".join(fields[:1] + leds.get(fields[0], ["0"] * 5))
        elif letter == "D":
            return "c0D" + ",".join(fields[:1] + timings.get(fields[0], [""] * 16))
        elif letter == "N":
            return "c0N" + ",".join(params)
        elif letter == "V":
            return "c0V" + VERSION
    return "c0" + letter + "OK"


class Handler(socketserver.BaseRequestHandler):
    def handle(self):
        buffer = b""
        while True:
            data = self.request.recv(4096)
            if not data:
                return
            buffer += data
            while b"\r\n" in buffer:
                line, buffer = buffer.split(b"\r\n", 1)
                frame = line.decode("ascii", "replace")
                print("got: " + frame, flush=True)
                if frame.startswith("c0") and len(frame) >= 3:
                    self.request.sendall((answer(frame) + "\r\n").encode("ascii"))


class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True


if __name__ == "__main__":
    with Server(("127.0.0.1", int(sys.argv[1])), Handler) as server:
        print("device stand-in listening on 127.0.0.1:%s" % sys.argv[1], flush=True)
        server.serve_forever()
