#!/usr/bin/env python3
"""Stand-in for the TYR acquisition module (a device): plays the module's side of its serial port
(a pseudo-terminal made by socat here). It answers the version request and sends a data frame of
5 samples of the 8 measured leads every 10 ms, from a synthetic 60 bpm ECG, in the frame layout
that ECGAcquisitor.cs (TYRFrame) reads.

usage: tyr_module.py PORT [--event-at S] [--pause-at S] [--seconds S]
  --event-at S  press the user-event key S seconds after start
  --pause-at S  leave out the beats for 3 seconds from S seconds (a pause in the rhythm)
"""
import argparse, math, os, select, struct, time, tty

VERSION = (1, 2)


def frame(kind, payload):
    return bytes([0xA5, 0x5A, kind, len(payload)]) + payload + bytes([(kind + len(payload) + sum(payload)) & 0xFF])


def beat(t):
    def wave(center, width, height):
        return height * math.exp(-((t - center) / width) ** 2)
    return wave(0.2, 0.025, 150) - wave(0.33, 0.008, 100) + wave(0.35, 0.01, 1000) - wave(0.37, 0.008, 200) + wave(0.6, 0.05, 300)


def main():
    ap = argparse.ArgumentParser()
    ap.add_argument("port")
    ap.add_argument("--event-at", type=float, default=-1)
    ap.add_argument("--pause-at", type=float, default=-1)
    ap.add_argument("--seconds", type=float, default=60)
    args = ap.parse_args()
    fd = os.open(args.port, os.O_RDWR | os.O_NOCTTY)
    tty.setraw(fd)
    sample, received, start = 0, b"", time.monotonic()
    while time.monotonic() - start < args.seconds:
        if select.select([fd], [], [], 0)[0]:
            received += os.read(fd, 256)
            if bytes([0xA5, 0x5A, 2, 0, 2]) in received:
                received = b""
                os.write(fd, frame(2, bytes(VERSION)))
        now = sample / 500.0
        samples = b""
        for _ in range(5):
            t = (sample % 500) / 500.0
            value = beat(t)
            if args.pause_at >= 0 and args.pause_at <= sample / 500.0 < args.pause_at + 3:
                value = 0.0
            leads = [0.6 * value, value] + [(0.4 + 0.2 * v) * value for v in range(6)]
            samples += struct.pack("<8h", *[int(x) for x in leads])
            sample += 1
        event = 1 if args.event_at >= 0 and args.event_at <= now < args.event_at + 0.1 else 0
        payload = samples + struct.pack("<BHBBB", 0, 0, 0, event, 0)
        try:
            os.write(fd, frame(1, payload))
        except BlockingIOError:
            pass
        time.sleep(max(0.0, start + sample / 500.0 - time.monotonic()))


if __name__ == "__main__":
    main()
