# writes tests/data/sample.plt (usage: python3 make_sample_plt.py <output>)
import sys
def pe(n):
    v = 2 * abs(n) + (1 if n < 0 else 0)
    out = []
    while True:
        g, v = v & 63, v >> 6
        if v == 0:
            out.append(191 + g); break
        out.append(63 + g)
    return bytes(out)
ESC = b'\x1b'
d = b'IN;SP1;PU0,0;PD4000,0,4000,4000,0,4000,0,0;PU2000,2000;CI1000;'
d += b'SP2;LT2;PA6000,0;PD8000,2000;LT;'
d += b'PU1000,5000;LBHello\x03;'
d += b'SP3;PW0.5;PU6000,4000;PM0;PD8000,4000,8000,6000,6000,4000;PM2;FP;EP;'
d += b'SP4;PU10000,0;RA12000,2000;'
# encoded polyline: pen up to (1000,6000) absolute, then three relative pen-down moves
d += b'SP5;PE<=' + pe(1000) + pe(6000) + pe(2000) + pe(0) + pe(0) + pe(1000) + pe(-2000) + pe(0) + b';'
# PCL raster at the pen position: 64 x 32 dots, 75 dpi, checker of 8-dot squares
d += b'PU10000,4000;' + ESC + b'%1A' + ESC + b'*t75R' + ESC + b'*r64S' + ESC + b'*r32T' + ESC + b'*r1A'
for y in range(32):
    row = bytes([0xFF if ((x + y // 8) % 2 == 0) else 0x00 for x in range(8)])
    d += ESC + b'*b8W' + row
d += ESC + b'*rC' + ESC + b'%0B'
d += b'PG;SP1;PU0,0;PD1000,1000;\n'
open(sys.argv[1], 'wb').write(d)
