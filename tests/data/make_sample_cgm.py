# writes tests/data/sample.cgm (usage: python3 make_sample_cgm.py <output>)
import struct, sys
def el(cls, eid, params=b'', long_form=False):
    n = len(params)
    if n > 30 or long_form:
        out = struct.pack('>HH', (cls << 12) | (eid << 5) | 31, n)
    else:
        out = struct.pack('>H', (cls << 12) | (eid << 5) | n)
    out += params
    if n % 2: out += b'\0'
    return out
def s(t): return bytes([len(t)]) + t.encode()
def v(*xs): return b''.join(struct.pack('>h', x) for x in xs)
def rgb(r, g, b): return bytes([r, g, b])
d = el(0, 1, s('sample'))                       # BEGIN METAFILE
d += el(1, 1, v(2))                             # METAFILE VERSION 2
d += el(1, 13, s('Helvetica'))                  # FONT LIST
d += el(0, 3, s('p1'))                          # BEGIN PICTURE
d += el(2, 2, v(1))                             # COLOUR SELECTION MODE direct
d += el(2, 6, v(0, 0, 1000, 1000))              # VDC EXTENT
d += el(2, 7, rgb(255, 255, 255))               # BACKGROUND COLOUR
d += el(0, 4)                                   # BEGIN PICTURE BODY
d += el(5, 4, rgb(255, 0, 0))                   # LINE COLOUR red
d += el(4, 1, v(100, 100, 400, 100, 400, 300, 100, 300, 100, 100, 250, 400, 400, 300, 250, 50), long_form=True)  # POLYLINE, 8 points (long form)
d += el(5, 4, rgb(0, 0, 255))                   # LINE COLOUR blue
d += el(5, 30, v(1))                            # EDGE VISIBILITY on
d += el(5, 29, rgb(0, 128, 0))                  # EDGE COLOUR green
d += el(4, 12, v(700, 700, 150))                # CIRCLE
d += el(5, 22, v(1))                            # INTERIOR STYLE solid
d += el(5, 23, rgb(255, 200, 0))                # FILL COLOUR
d += el(4, 7, v(500, 100, 900, 100, 700, 400))  # POLYGON (filled triangle)
d += el(5, 22, v(0))                            # INTERIOR STYLE hollow
d += el(4, 11, v(100, 500, 400, 650))           # RECTANGLE
d += el(4, 16, v(250, 800, 100, 0, 0, 100, 100, 1))  # CIRCULAR ARC CENTRE CLOSE (chord)
d += el(4, 17, v(600, 900, 750, 900, 600, 950)) # ELLIPSE
d += el(5, 15, v(40))                           # CHARACTER HEIGHT
d += el(5, 14, rgb(0, 0, 0))                    # TEXT COLOUR
d += el(4, 4, v(100, 450, 1) + s('CGM text'))   # TEXT final
d += el(0, 6, v(1))                             # BEGIN SEGMENT 1
d += el(5, 4, rgb(128, 0, 128))                 # LINE COLOUR purple
d += el(4, 1, v(800, 500, 950, 500, 950, 600))  # POLYLINE inside the segment
d += el(0, 7)                                   # END SEGMENT
d += el(8, 1, v(1) + struct.pack('>iiii', 1 << 16, 0, 0, 1 << 16) + v(0, 150) + v(1))  # COPY SEGMENT 1 moved up by 150
import zlib
def png(w, h, px):
    raw = b''.join(b'\0' + b''.join(bytes(px(x, y)) for x in range(w)) for y in range(h))
    def chunk(t, c): return struct.pack('>I', len(c)) + t + c + struct.pack('>I', zlib.crc32(t + c) & 0xffffffff)
    return b'\x89PNG\r\n\x1a\n' + chunk(b'IHDR', struct.pack('>IIBBBBB', w, h, 8, 2, 0, 0, 0)) + chunk(b'IDAT', zlib.compress(raw)) + chunk(b'IEND', b'')
tile = png(100, 100, lambda x, y: (0, 160, 255) if (x // 25 + y // 25) % 2 else (255, 255, 255))
d += el(0, 17, v(800, 400) + v(0, 1) + v(1, 1) + v(100, 100) + struct.pack('>ii', 0, 0) + v(0, 0) + v(100, 100))  # BEGIN TILE ARRAY
d += el(4, 29, v(9) + v(0) + v(8) + b'\0' + tile)   # TILE, PNG compressed
d += el(0, 18)                                  # END TILE ARRAY
cells = b''.join(bytes(c) for c in [(255,0,0),(0,255,0),(0,0,255),(0,0,0)] * 4)
d += el(4, 9, v(450, 450, 550, 550, 550, 450) + v(4, 4) + v(8) + v(1) + cells, long_form=True)  # CELL ARRAY packed
d += el(0, 5)                                   # END PICTURE
d += el(0, 2)                                   # END METAFILE
open(sys.argv[1], 'wb').write(d)
