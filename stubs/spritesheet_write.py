#!/usr/bin/env python3
# Replacement for the SpriteSheetRuntime sample's content writer: packs each sprite sheet's frames side
# by side into one texture and writes the sheet's .xnb in the layout SpriteSheetRuntime.cs reads.
"""Frames are plain placeholders made here: numbers are tally bars, coins and counters plain discs.

Usage (from src/): python3 ../stubs/spritesheet_write.py <outdir>"""
import os, struct, sys

from mgfx_pack import string  # .NET BinaryWriter's string

CLEAR = (0, 0, 0, 0)
WHITE = (255, 255, 255, 255)


def tally(count, size=128, bar=8, gap=4):
    """count white bars across a clear square: the digit a number frame stands for."""
    left = (size - count * (bar + gap) + gap) // 2
    return [[WHITE if 16 <= y < size - 16 and 0 <= x - left < count * (bar + gap) and (x - left) % (bar + gap) < bar
             else CLEAR for x in range(size)] for y in range(size)]


def disc(colour, size):
    r = size / 2
    return [[colour if (x + 0.5 - r) ** 2 + (y + 0.5 - r) ** 2 <= r * r else CLEAR for x in range(size)]
            for y in range(size)]


SHEETS = {
    "numbers/numbers": [("%02d" % i, tally(i)) for i in range(10)],
    "coins/coins": [("coin00", disc((205, 127, 50, 255), 256)),   # bronze
                    ("coin01", disc((192, 192, 192, 255), 256)),  # silver
                    ("coin02", disc((255, 215, 0, 255), 256)),    # gold
                    ("coin03", disc((64, 64, 64, 255), 256))],    # empty slot
    "counter/counter": [("counter00", disc((96, 96, 96, 255), 32)),   # not reached
                        ("counter01", disc(WHITE, 32))],              # reached
}


def sheet_xnb(frames):
    width = sum(len(image[0]) for _, image in frames)
    height = max(len(image) for _, image in frames)
    rows = [[CLEAR] * width for _ in range(height)]
    rects, x = [], 0
    for name, image in frames:
        for y, row in enumerate(image):
            rows[y][x:x + len(row)] = row
        rects.append((name, x, 0, len(image[0]), len(image)))
        x += len(image[0])
    pixels = b"".join(bytes(c for pixel in row for c in pixel) for row in rows)

    # Readers: 1 = the sheet, 2 = its Texture2D (SurfaceFormat.Color, one level).
    body = b"\x02" + string("SpriteSheetRuntime.SpriteSheetReader, GrowingPains") + struct.pack("<i", 0)
    body += string("Microsoft.Xna.Framework.Content.Texture2DReader") + struct.pack("<i", 0)
    body += b"\x00\x01\x02" + struct.pack("<iiiii", 0, width, height, 1, len(pixels)) + pixels
    body += struct.pack("<i", len(rects))
    for name, *rect in rects:
        body += string(name) + struct.pack("<iiii", *rect)
    return b"XNBd\x05\x00" + struct.pack("<I", 10 + len(body)) + body


def main():
    outdir = sys.argv[1]
    for path, frames in SHEETS.items():
        os.makedirs(os.path.dirname(os.path.join(outdir, path)), exist_ok=True)
        with open(os.path.join(outdir, path + ".xnb"), "wb") as f:
            f.write(sheet_xnb(frames))


if __name__ == "__main__":
    main()
