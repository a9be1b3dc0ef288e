# Writes small.emf (200 x 100 px, MM_TEXT): a black stock pen and a red brush, a move and two lines,
# a filled triangle (EMR_POLYGON), "Hello" in blue Arial (EMR_EXTTEXTOUTW), EOF.
import struct
def rec(t, data): return struct.pack('<II', t, 8 + len(data)) + data
font = struct.pack('<i5i8B', 2, -16, 0, 0, 0, 400, 0, 0, 0, 0, 0, 0, 0, 0) + 'Arial'.encode('utf-16-le').ljust(64 + 256, b'\0')
text = 'Hello'.encode('utf-16-le').ljust(12, b'\0')
body = [rec(37, struct.pack('<I', 0x80000007)),                       # SELECTOBJECT BLACK_PEN
        rec(39, struct.pack('<4I', 1, 0, 0x0000FF, 0)),               # CREATEBRUSHINDIRECT 1: solid red
        rec(37, struct.pack('<I', 1)),
        rec(27, struct.pack('<2i', 10, 10)),                          # MOVETOEX
        rec(54, struct.pack('<2i', 190, 10)),                         # LINETO
        rec(54, struct.pack('<2i', 190, 90)),
        rec(3, struct.pack('<4iI6i', 20, 30, 100, 80, 3, 20, 80, 60, 30, 100, 80)),  # POLYGON
        rec(82, font), rec(37, struct.pack('<I', 2)),                 # EXTCREATEFONTINDIRECTW 2, select
        rec(24, struct.pack('<I', 0xFF0000)),                         # SETTEXTCOLOR blue
        rec(84, struct.pack('<4iIff2iIII4iI', 120, 44, 160, 60, 1, 0, 0, 120, 44, 5, 76, 0, 0, 0, 0, 0, 88)
            + text + struct.pack('<5i', 8, 8, 8, 8, 8)),              # EXTTEXTOUTW
        rec(14, struct.pack('<3I', 0, 16, 20))]                       # EOF
size = 108 + sum(map(len, body))
head = rec(1, struct.pack('<8iIIIIHHIII2i2iIII2i', 0, 0, 199, 99, 0, 0, 5291, 2645, 0x464D4520, 0x10000, size,
                          len(body) + 1, 3, 0, 0, 0, 0, 1920, 1080, 508, 286, 0, 0, 0, 508000, 286000))
open(__file__.replace('make_small_emf.py', 'small.emf'), 'wb').write(head + b''.join(body))
