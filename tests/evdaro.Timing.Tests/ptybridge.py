# Pseudo-terminal for the serial tests: prints the slave name, then copies hex lines from stdin
# to the master and what the master reads to stdout as hex lines.
import os, sys, tty, select, binascii
m, s = os.openpty()
tty.setraw(s)
sys.stdout.write(os.ttyname(s) + "\n"); sys.stdout.flush()
pending = b""
while True:
    r, _, _ = select.select([m, 0], [], [])
    if m in r:
        try:
            d = os.read(m, 4096)
        except OSError:
            d = b""
        if d:
            sys.stdout.write(binascii.hexlify(d).decode() + "\n"); sys.stdout.flush()
    if 0 in r:
        d = os.read(0, 4096)
        if not d:
            break
        pending += d
        while b"\n" in pending:
            line, pending = pending.split(b"\n", 1)
            os.write(m, binascii.unhexlify(line.strip()))
