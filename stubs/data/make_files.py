#!/usr/bin/env python3
"""Writes the small stand-in game client files in this folder, in the client's own formats
(see ../shared/NOTES.md): placeholder art, a full hues.mul and three multis."""
import colorsys
import os
import struct

HERE = os.path.dirname(os.path.abspath(__file__))

# Tile IDs that the program names: (kind, rise in pixels, grey level of the top face)
FLOORS = {0x0495: 22, 0x0496: 20, 0x0497: 18, 0x0498: 24}
FOUNDATION = 0x31F4
BLOCKS = {
    0x0001: (10, 12),                                      # the destroy set's thumbnail
    0x0006: (40, 26), 0x0007: (40, 24), 0x0008: (40, 22), 0x0009: (40, 20),   # walls
    0x0675: (44, 28), 0x0677: (44, 27),                    # doors
    0x071F: (20, 25), 0x0720: (30, 23),                    # stairs
}


def grey(g):
    return (g << 10) | (g << 5) | g


def half(x):
    """Half height of the 44 x 44 diamond at column x."""
    return min(x, 43 - x) + 1


def art(width, height, pixel):
    """One static art entry: pixel(x, y) gives a 5-5-5 colour or None for transparent."""
    rows = []
    for y in range(height):
        words, x, last = [], 0, 0
        while x < width:
            if pixel(x, y) is None:
                x += 1
                continue
            start = x
            run = []
            while x < width and pixel(x, y) is not None:
                run.append(pixel(x, y))
                x += 1
            words += [start - last, len(run)] + run
            last = x
        rows.append(words + [0, 0])
    table, offset = [], 0
    for row in rows:
        table.append(offset)
        offset += len(row)
    data = struct.pack('<iHH', 0, width, height) + struct.pack('<%dH' % height, *table)
    for row in rows:
        data += struct.pack('<%dH' % len(row), *row)
    return data


def floor(level):
    def pixel(x, y):
        d = abs(y - 21.5) + abs(x - 21.5)
        if d > 22:
            return None
        return grey(8 if d > 20 else level)
    return art(44, 44, pixel)


def block(rise, level):
    def pixel(x, y):
        top = 22 - half(x)
        bottom = 21 + half(x)
        if y < top or y > bottom + rise:
            return None
        if y <= bottom:
            return grey(level)
        return grey(level - 8 if x < 22 else level - 12)
    return art(44, 44 + rise, pixel)


def write_index(name, entries, count):
    with open(os.path.join(HERE, name), 'wb') as f:
        for i in range(count):
            offset, length = entries.get(i, (-1, 0))
            f.write(struct.pack('<iii', offset, length, 0))


def write_art():
    entries, data = {}, b''
    arts = {i: floor(v) for i, v in FLOORS.items()}
    arts[FOUNDATION] = floor(14)
    arts.update({i: block(*v) for i, v in BLOCKS.items()})
    for tile_id, blob in sorted(arts.items()):
        entries[0x4000 + tile_id] = (len(data), len(blob))
        data += blob
    with open(os.path.join(HERE, 'art.mul'), 'wb') as f:
        f.write(data)
    write_index('artidx.mul', entries, 0x4000 + max(arts) + 1)


def write_hues():
    names = ['Red', 'Orange', 'Yellow', 'Lime', 'Green', 'Teal', 'Cyan', 'Azure', 'Blue', 'Violet', 'Purple', 'Rose']
    with open(os.path.join(HERE, 'hues.mul'), 'wb') as f:
        for block_no in range(375):
            f.write(struct.pack('<i', 0))
            for h in range(8):
                i = block_no * 8 + h
                angle = (i * 37) % 360
                r, g, b = colorsys.hsv_to_rgb(angle / 360.0, 0.4 + (i % 7) * 0.1, 1.0)
                shades = [(int(r * s) << 10) | (int(g * s) << 5) | int(b * s) for s in range(32)]
                name = ('%s %d' % (names[angle // 30], i)).encode('ascii')
                f.write(struct.pack('<34H', *(shades + [shades[28], shades[28]])))
                f.write(name.ljust(20, b'\0'))


def write_multis():
    def tiles_with_foundation():
        t = [(FOUNDATION, x, y, 0) for x in range(-3, 4) for y in range(-3, 4)]
        for x in range(-2, 3):
            for y in range(-2, 3):
                t.append((0x0495, x, y, 7))
                t.append((0x0497, x, y, 27))
                if (x, y) == (0, 2):
                    t.append((0x0675, x, y, 7))
                elif abs(x) == 2 or abs(y) == 2:
                    t.append((0x0006, x, y, 7))
        return t

    def tiles_without_foundation():
        t = []
        for x in range(-2, 2):
            for y in range(-2, 2):
                t.append((0x0496, x, y, 0))
                t.append((0x0498, x, y, 20))
                if x in (-2, 1) or y in (-2, 1):
                    t.append((0x0007, x, y, 0))
        return t

    entries, data = {}, b''
    for index, tiles in ((0, tiles_with_foundation()), (2, tiles_without_foundation())):
        blob = b''.join(struct.pack('<Hhhhi', *tile, 1) for tile in tiles)
        entries[index] = (len(data), len(blob))
        data += blob
    with open(os.path.join(HERE, 'multi.mul'), 'wb') as f:
        f.write(data)
    write_index('multi.idx', entries, 3)   # multi 1 is absent (empty)


if __name__ == '__main__':
    write_art()
    write_hues()
    write_multis()
