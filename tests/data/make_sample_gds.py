# writes tests/data/sample.gds (usage: python3 make_sample_gds.py <output>)
import struct, sys, math
def real8(v):
    if v == 0: return b'\0'*8
    s = 0x80 if v < 0 else 0
    v = abs(v); e = 64
    while v >= 1: v /= 16; e += 1
    while v < 1/16: v *= 16; e -= 1
    m = int(round(v * (1 << 56)))
    return bytes([s | e]) + m.to_bytes(7, 'big')
def rec(t, dt, data=b''):
    if len(data) % 2: data += b'\0'
    return struct.pack('>HBB', len(data) + 4, t, dt) + data
def i16(*v): return b''.join(struct.pack('>h', x) for x in v)
def i32(*v): return b''.join(struct.pack('>i', x) for x in v)
def s(t): return t.encode()
date = i16(2024, 5, 17, 10, 30, 0) * 2
zero_date = len(sys.argv) > 2
out = rec(0, 2, i16(600))
out += rec(1, 2, i16(0,0,0,0,0,0)*2 if zero_date else date)
out += rec(2, 6, s('LIB')) + rec(3, 5, real8(0.001) + real8(1e-9))
# CELL
out += rec(5, 2, date) + rec(6, 6, s('CELL'))
out += rec(8, 0) + rec(0x0D, 2, i16(1)) + rec(0x0E, 2, i16(0)) + rec(0x10, 3, i32(0,0, 2000,0, 2000,1000, 0,1000, 0,0)) + rec(0x11, 0)
out += rec(9, 0) + rec(0x0D, 2, i16(2)) + rec(0x0E, 2, i16(0)) + rec(0x21, 2, i16(1)) + rec(0x0F, 3, i32(100)) + rec(0x10, 3, i32(0,1500, 1000,1500, 1000,2500)) + rec(0x11, 0)
out += rec(0x0C, 0) + rec(0x0D, 2, i16(3)) + rec(0x16, 2, i16(0)) + rec(0x17, 1, i16(5)) + rec(0x0F, 3, i32(200)) + rec(0x10, 3, i32(1000, 500)) + rec(0x19, 6, s('GDS')) + rec(0x11, 0)
out += rec(0x2D, 0) + rec(0x0D, 2, i16(4)) + rec(0x2E, 2, i16(0)) + rec(0x10, 3, i32(1500,1500, 1900,1500, 1900,1900, 1500,1900, 1500,1500)) + rec(0x11, 0)
out += rec(7, 0)
# TOP
out += rec(5, 2, date) + rec(6, 6, s('TOP'))
out += rec(0x0A, 0) + rec(0x12, 6, s('CELL')) + rec(0x1A, 1, i16(0)) + rec(0x1B, 5, real8(2.0)) + rec(0x1C, 5, real8(90.0)) + rec(0x10, 3, i32(-1000, 0)) + rec(0x11, 0)
out += rec(0x0B, 0) + rec(0x12, 6, s('CELL')) + rec(0x13, 2, i16(3, 2)) + rec(0x10, 3, i32(0,4000, 9000,4000, 0,10000)) + rec(0x11, 0)
out += rec(7, 0) + rec(4, 0)
open(sys.argv[1], 'wb').write(out)
