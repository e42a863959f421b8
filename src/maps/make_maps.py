#!/usr/bin/env python3
"""Writes the game's map files into the folder given as the first argument: maps 0000.gpm to
0008.gpm (the nine levels), tut.gpm (the tutorial), menus.gpm and trialmenus.gpm, in the layout
Map.Load, Objects.Load and View.LoadAll read. Levels are measured in U, the player's width at the
start; y grows downward and every level starts on a floor at y = 0."""
import math
import os
import struct
import sys

U = 1.0 / 8192
HALF = 8192.0
EMPTY, SOLID = 1, 2
GLOWSTICK, DOOR, CHECKPOINT, MINE, BOMBER, LAUNCHER, SPIKESWING, LASER, GOAL = range(9)
ALL, HARDER = 7, 6  # difficulty flags: Easy 1, Medium 2, Hard 4
NONE, HORIZONTAL, VERTICAL, BOUNCER, PINGPONG, GRAVITY = range(6)
UP, RIGHT, DOWN, LEFT = 1, 2, 4, 8


def paint(node, l, t, size, tile, rect):
    """Paints rect into the quadtree node covering the square at (l, t) as MapSection.SetTile
    does: a leaf is a tile number, a split a list of its four children tl, tr, bl, br."""
    rl, rt, rr, rb = rect
    if rl >= l + size or rr <= l or rt >= t + size or rb <= t:
        return node
    if l >= rl and l + size <= rr and t >= rt and t + size <= rb:
        return tile
    if not isinstance(node, list):
        node = [node] * 4
    h = size / 2
    node = [paint(node[0], l, t, h, tile, rect), paint(node[1], l + h, t, h, tile, rect),
            paint(node[2], l, t + h, h, tile, rect), paint(node[3], l + h, t + h, h, tile, rect)]
    return tile if node == [tile] * 4 else node


def tree_bytes(node, out):
    if isinstance(node, list):
        out.append(0)  # a split; Map.Load works out which splits are mostly solid
        for child in node:
            tree_bytes(child, out)
    else:
        out.append(node)
    return out


class Map:
    def __init__(self, fractal=0, tree=SOLID):
        self.fractal = fractal
        self.scale = U
        self.tree = tree
        # World to fractal plane: (world + trans) * fractal_scale, as Map.FractalInfo.Transform.
        self.fractal_scale = 1.0 / 8192
        self.fractal_trans = (0, 0)

    def tile(self, tile, l, t, r, b):
        s = self.scale
        self.tree = paint(self.tree, -HALF, -HALF, 2 * HALF, tile, (l * s, t * s, r * s, b * s))

    def data(self):
        # Version 0, the fractal type and the two fractals: FractalInfo.Init's constant, no angle.
        fractal = struct.pack('<6f', 0.123, 0.745, self.fractal_scale, 0, *self.fractal_trans)
        return struct.pack('<ii', 0, self.fractal) + fractal * 2 + bytes(tree_bytes(self.tree, []))


class Level(Map):
    def __init__(self, fractal):
        Map.__init__(self, fractal)
        self.objects = []
        self.views = []

    def add(self, tag, l, t, w, h, extra=b'', levels=ALL):
        self.objects.append(struct.pack('<ii4f', tag, levels, l * U, t * U, w * U, h * U) + extra)

    def stick(self, x, floor, w=1):
        self.add(GLOWSTICK, x, floor - 1.5 * w, w, 1.5 * w)

    def door(self, l, t, r, b):
        self.add(DOOR, l, t, r - l, b - t)

    def checkpoint(self, x, floor, size):
        self.add(CHECKPOINT, x, floor - size, size, size)

    def goal(self, x, floor, size):
        self.add(GOAL, x, floor - size, size, size)

    def mine(self, cx, cy, size, move=NONE, angle=0, k=1, speed=0, offset=0, levels=ALL):
        self.add(MINE, cx - size / 2, cy - size / 2, size, size,
                 struct.pack('<i3fi', move, angle, k, speed, offset), levels)

    def laser(self, l, t, size, dirn, move=NONE, angle=0, k=1, speed=0, levels=ALL):
        self.add(LASER, l, t, size, size,
                 struct.pack('<i3fii', move, angle, k, speed, 0, dirn), levels)

    def swing(self, cx, cy, size, length, angle, gravity, levels=ALL):
        self.add(SPIKESWING, cx - size / 2, cy - size / 2, size, size,
                 struct.pack('<i3fi', length, angle, 0, gravity, 0), levels)

    def launcher(self, x, floor, size, angle, strengths, firerate, firetime, minetime, levels=ALL):
        self.add(LAUNCHER, x, floor - size, size, size,
                 struct.pack('<4f4i', angle, strengths[0], strengths[1], 0.002, firerate, 0,
                             firetime, minetime), levels)

    def bomber(self, x, floor, size, firerate, firetime, levels=ALL):
        self.add(BOMBER, x, floor - size, size, size,
                 struct.pack('<4i', firerate, firetime, 60, 90), levels)

    def view(self, l, t, r, b):
        self.views.append((l, t, r, b))

    def room(self, l, t, r, b):
        self.tile(EMPTY, l, t, r, b)
        self.view(l, t, r, b)

    def data(self):
        # The fractals are centred on the views, 64 fractal units a world unit (a 128-width room
        # spans about one), the Mandelbrot set's body half a unit left of the centre.
        cx = (min(v[0] for v in self.views) + max(v[2] for v in self.views)) / 2 * U
        cy = (min(v[1] for v in self.views) + max(v[3] for v in self.views)) / 2 * U
        self.fractal_scale = 64
        self.fractal_trans = (-cx - (0.5 / 64 if self.fractal == 0 else 0), -cy)
        return (Map.data(self) + struct.pack('<i', len(self.objects)) + b''.join(self.objects) +
                struct.pack('<i', len(self.views)) +
                b''.join(struct.pack('<4f', t * U, b * U, l * U, r * U) for l, t, r, b in self.views))


def corridor(n):
    """Three rooms in a row, each its own view: glow sticks and their door in the first, a
    checkpoint at the start of the others, the goal at the end of the last."""
    lv = Level(n % 2)
    lv.room(-16, -40, 96, 0)
    lv.tile(SOLID, 22, -3, 34, 0)
    lv.tile(SOLID, 54, -4, 66, 0)
    lv.stick(10, 0)
    lv.stick(27.5, -3)
    lv.stick(44, 0)
    lv.stick(59.5, -4)
    lv.door(88, -40, 92, 0)
    lv.room(96, -48, 224, 0)
    lv.checkpoint(100, 0, 4)
    lv.room(224, -64, 368, 0)
    lv.checkpoint(228, 0, 6)
    lv.goal(352, 0, 12)
    return lv


def second_door(lv):
    """Two big glow sticks in the second room and a wider door at its end that they open."""
    lv.stick(112, 0, 5)
    lv.stick(194, 0, 5)
    lv.door(216, -48, 222, 0)


def pit_laser(lv, l, levels=ALL, **move):
    """A pit in the floor of the third room with a laser beam across it, to jump over."""
    lv.tile(EMPTY, l, 0, l + 20, 16)
    lv.laser(l, 7, 2, RIGHT, levels=levels, **move)


def ledges(shaft_l, shaft_r, size, top):
    """(left, right, top) of ledges up a shaft from a floor at 0 to above top, taking turns from
    its right and its left side and overlapping by 8 in the middle, each higher than the last by
    about 5 player widths as the player grows (90 ticks a ledge). The last is on the left."""
    mid = (shaft_l + shaft_r) / 2
    out = []
    y = 0
    while y > top or len(out) % 2:
        y -= round(5 * size)
        size *= 2 ** (90 / 700)
        out.append((mid - 4, shaft_r, y) if len(out) % 2 == 0 else (shaft_l, mid + 4, y))
    return out


def tower():
    """Level 3: the camera keeps x = 0 in the middle and the floor near the bottom, so the
    level is a shaft climbed from the origin, framed by three views from its floor, each taller
    than the last."""
    lv = Level(1)
    steps = ledges(-16, 16, 1.0, -110)
    top = steps[-1][2] - 24
    lv.tile(EMPTY, -16, top, 16, 0)
    for l, r, y in steps:
        lv.tile(SOLID, l, y, r, y + 1)
    for i in (1, 2, 3):
        lv.view(-16, top * i / 3, 16, 0)
    lv.stick(-11, 0)
    for i in (1, 2, 3):
        lv.stick(-11 if i % 2 else 9.5, steps[i][2])
    # The door shuts off the standing spot on ledge 5 (from 0) until the sticks below are in.
    lv.door(-4, steps[6][2] + 1, -2, steps[5][2])
    lv.checkpoint(9, steps[6][2], 3)
    lv.checkpoint(-14, steps[11][2], 5)
    # Mines crossing the shaft just under a ledge: jump up past them.
    lv.mine(0, steps[7][2] + 2, 1.5, PINGPONG, 90, speed=0.1)
    lv.mine(0, steps[11][2] + 2, 1.5, PINGPONG, -90, speed=0.08, levels=HARDER)
    lv.goal(-14, steps[-1][2], 8)
    return lv


def levels():
    out = [corridor(n) if n != 3 else tower() for n in range(9)]
    lv = out[0]
    lv.mine(160, -1, 2, HORIZONTAL, 10, speed=0.06)
    lv.mine(280, -1.5, 3, HORIZONTAL, 6, speed=0.05, levels=HARDER)
    lv = out[1]
    lv.mine(140, -12, 2, VERTICAL, 5, speed=0.05)
    lv.mine(180, -12, 2, VERTICAL, 5, speed=0.05, offset=100)
    lv.mine(290, -30, 3, GRAVITY)
    lv.mine(260, -16, 3, VERTICAL, 4, speed=0.05, offset=50, levels=HARDER)
    lv = out[2]
    lv.swing(160, -44, 2, 21, math.pi / 2, 0.0008)
    lv.swing(288, -60, 2, 29, -math.pi / 2, 0.0006)
    lv.mine(260, -1.5, 3, levels=HARDER)
    lv = out[4]
    # A low beam in the second room, between two walls hanging from its ceiling: walk under it.
    lv.tile(SOLID, 120, -48, 124, -5)
    lv.tile(SOLID, 200, -48, 204, -6)
    lv.laser(198, -8, 2, LEFT)
    pit_laser(lv, 270)
    pit_laser(lv, 310, HARDER, move=VERTICAL, angle=1.5, k=0.5, speed=0.03)
    lv = out[5]
    lv.launcher(206, 0, 3, -0.6, (0.25, 0.4), 120, 60, 240)
    lv.launcher(330, 0, 3, -0.4, (0.3, 0.5), 100, 30, 220)
    lv.launcher(250, 0, 3, 0.5, (0.25, 0.35), 150, 90, 240, HARDER)
    lv = out[6]
    second_door(lv)
    lv.bomber(300, 0, 3, 150, 150)
    lv.bomber(340, 0, 3, 200, 75, HARDER)
    lv = out[7]
    lv.swing(160, -44, 2, 21, math.pi / 2, 0.0008)
    lv.mine(300, -24, 2, BOUNCER, speed=0.04)
    pit_laser(lv, 270)
    lv.mine(330, -30, 2, BOUNCER, speed=-0.03, levels=HARDER)
    lv = out[8]
    lv.mine(150, -1, 2, HORIZONTAL, 8, speed=0.06)
    lv.launcher(206, 0, 3, -0.6, (0.25, 0.4), 120, 60, 240)
    second_door(lv)
    lv.bomber(320, 0, 3, 150, 150)
    lv.mine(280, -20, 2, BOUNCER, speed=0.04, levels=HARDER)
    return out


def tutorial():
    """Laid out for Level.UpdateTutorial's pop-ups: glow sticks and a door, a wall (pop-up 1 past
    x 24.6), a step (2 past 57.3), a low tunnel to leave as growth starts (3 past 106.5), then
    (4 past 155.6) a shaft climbed through the pop-up 99 area (x 196.6 to 221, above -164) to a
    corridor that leads back left (5 at x under 131 above -82) to the goal, far enough on for
    pop-up 5's 50 ticks to pass before it is reached."""
    lv = Level(0)
    lv.room(-16, -20, 100, 0)
    lv.tile(SOLID, 30, -4, 38, 0)
    lv.stick(8, 0)
    lv.stick(33.5, -4)
    lv.stick(42, 0)
    lv.door(48, -20, 50, 0)
    lv.checkpoint(54, 0, 2)
    lv.tile(SOLID, 76, -3, 88, 0)
    lv.tile(EMPTY, 100, -6, 150, 0)
    lv.tile(EMPTY, 150, -12, 192, 0)
    lv.view(100, -24, 192, 0)
    steps = ledges(192, 232, 1.3, -166)
    top = steps[-1][2]
    lv.tile(EMPTY, 192, top - 28, 232, 0)
    for l, r, y in steps:
        lv.tile(SOLID, l, y, r, y + 1)
    lv.tile(EMPTY, -112, top - 28, 192, top)
    for i in range(3):
        lv.view(188, top * (i + 1) / 3, 236, top * i / 3)
    lv.view(-112, top - 28, 236, top * 2 / 3)
    lv.checkpoint(194, 0, 3)
    lv.checkpoint(194, steps[7][2], 5)
    lv.checkpoint(170, top, 8)
    lv.goal(-104, top, 8)
    return lv


# 5 by 7 letters for the menus' labels.
FONT = {
    'A': '.###. #...# #...# ##### #...# #...# #...#',
    'C': '.###. #...# #.... #.... #.... #...# .###.',
    'D': '####. #...# #...# #...# #...# #...# ####.',
    'E': '##### #.... #.... ####. #.... #.... #####',
    'F': '##### #.... #.... ####. #.... #.... #....',
    'G': '.###. #...# #.... #.### #...# #...# .###.',
    'H': '#...# #...# #...# ##### #...# #...# #...#',
    'I': '.###. ..#.. ..#.. ..#.. ..#.. ..#.. .###.',
    'K': '#...# #..#. #.#.. ##... #.#.. #..#. #...#',
    'L': '#.... #.... #.... #.... #.... #.... #####',
    'M': '#...# ##.## #.#.# #.#.# #...# #...# #...#',
    'N': '#...# ##..# #.#.# #..## #...# #...# #...#',
    'O': '.###. #...# #...# #...# #...# #...# .###.',
    'P': '####. #...# #...# ####. #.... #.... #....',
    'Q': '.###. #...# #...# #...# #.#.# #..#. .##.#',
    'R': '####. #...# #...# ####. #.#.. #..#. #...#',
    'S': '.#### #.... #.... .###. ....# ....# ####.',
    'T': '##### ..#.. ..#.. ..#.. ..#.. ..#.. ..#..',
    'U': '#...# #...# #...# #...# #...# #...# .###.',
    'Y': '#...# #...# .#.#. ..#.. ..#.. ..#.. ..#..',
}


def pixels(text, left, top):
    """The solid pixels of text, as (column, row) pairs, with its top-left pixel at (left, top)."""
    out = []
    for i, ch in enumerate(text):
        for row, bits in enumerate(FONT[ch].split() if ch != ' ' else []):
            out += [(left + 6 * i + col, top + row) for col, bit in enumerate(bits) if bit == '#']
    return out


def menus(trial):
    """PRESS START above the start menu's centre (-136, -80), in pixels of 32 units; the main
    menu's labels, one in each of its row bands, in pixels of 1/32, kept off the points the sub
    menus zoom in to (they draw under the map)."""
    mp = Map(0, EMPTY)
    # PRESS START spans about -2 to 1.5 of the fractal plane.
    mp.fractal_scale = 1.0 / 600
    mp.scale = 32
    for x, y in pixels('PRESS START', -37, -8):
        mp.tile(SOLID, x, y, x + 1, y + 1)
    mp.scale = 1 / 32
    sub = [(-0.3134766, -0.328125), (0.2832031, 0.09350586), (-0.1875, 0.4841309),
           (-0.3261719, 0.9973145)]
    labels = ['PLAY', 'OPTIONS', 'OTHER GAMES', 'CREDITS'] + ['UNLOCK FULL GAME'] * trial + ['QUIT']
    bands = [-15, -2, 11, 25, 38, 51]
    for label, band in zip(labels, bands):
        width = 6 * len(label) - 1
        for shift in (0, -1, 1, -2, 2, -3, 3):
            px = pixels(label, 2 - width // 2 + shift, band + 3)
            if not any(abs(x + 0.5 - cx * 32) < 0.65 and abs(y + 0.5 - cy * 32) < 0.65
                       for x, y in px for cx, cy in sub):
                break
        for x, y in px:
            mp.tile(SOLID, x, y, x + 1, y + 1)
    return mp


def main():
    out = sys.argv[1]
    os.makedirs(out, exist_ok=True)
    files = {'%04d.gpm' % n: lv for n, lv in enumerate(levels())}
    files.update({'tut.gpm': tutorial(), 'menus.gpm': menus(False), 'trialmenus.gpm': menus(True)})
    for name, mp in files.items():
        with open(os.path.join(out, name), 'wb') as f:
            f.write(mp.data())


main()
