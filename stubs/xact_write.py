# Replacement for the XACT authoring tool: writes sfx.xgs, Wave Bank.xwb and Sound Bank.xsb, in the
# layout MonoGame's AudioEngine, WaveBank and SoundBank read, from the cue list below and plain tones.
# Run from src/: python3 ../stubs/xact_write.py <outdir>
import math, os, struct, sys

RATE = 22050
BANK = b"Wave Bank"

# cue name, tone frequency in Hz, length in seconds, loops for ever
CUES = [
    ("Checkpoint", 660, 0.3, False),
    ("Collect", 880, 0.15, False),
    ("Death", 220, 0.5, False),
    ("DoorOpen", 330, 0.4, False),
    ("Explode", 110, 0.5, False),
    ("Goal", 990, 0.5, False),
    ("Jump", 520, 0.15, False),
    ("Land", 260, 0.1, False),
    ("Laser", 210, 0.5, True),
    ("Launch", 150, 0.3, False),
    ("MenuCancel", 400, 0.1, False),
    ("MenuMove", 600, 0.05, False),
    ("MenuSelect", 800, 0.1, False),
    ("Spike", 1200, 0.2, False),
    ("Grow", 700, 0.3, False),
    ("Shrink", 350, 0.3, False),
]

# Distance (in quarter screen widths, as Sound.CalculateDistance gives it) to volume in 1/100 dB:
# full near the player, quieter further off, silent (-96 dB) from 12 on, as at the laser's resting 1000.
DISTANCE_MAX = 1000.0
CURVE = [(0.0, 0), (2.0, -600), (8.0, -2400), (12.0, -9600), (DISTANCE_MAX, -9600)]

VOLUME_0DB = 180  # XACT's byte volume for 0 dB


def tone(freq, seconds, loop):
    # A looping tone is a whole number of cycles long so that it joins up; others fade in and out
    # over 5 ms so that they don't click.
    n = int(RATE * seconds)
    if loop:
        n = round(round(seconds * freq) * RATE / freq)
    fade = RATE // 200
    out = bytearray()
    for i in range(n):
        env = 1.0 if loop else min(1.0, i / fade, (n - 1 - i) / fade)
        out += struct.pack("<h", int(16000 * env * math.sin(2 * math.pi * freq * i / RATE)))
    return bytes(out)


def name(text, size=None):
    text = text.encode("ascii") if isinstance(text, str) else text
    return text.ljust(size, b"\0") if size else text + b"\0"


def global_settings():
    categories = struct.pack("<BHHBHBB", 255, 0, 0, 0, 0xFFFF, VOLUME_0DB, 1)
    category_names = name("Default")
    # public (1) and per cue instance (4), so that Cue.SetVariable takes it
    variables = struct.pack("<Bfff", 0x05, 0.0, 0.0, DISTANCE_MAX)
    variable_names = name("Distance")
    rpc = struct.pack("<HBH", 0, len(CURVE), 0)  # variable 0 drives parameter 0, the volume
    for x, y in CURVE:
        rpc += struct.pack("<ffB", x, y, 0)
    header_size = 77
    cat_off = header_size
    var_off = cat_off + len(categories)
    cat_names_off = var_off + len(variables)
    var_names_off = cat_names_off + len(category_names)
    rpc_off = var_names_off + len(variable_names)
    header = struct.pack("<4sHHHQB", b"XGSF", 46, 42, 0, 0, 1)
    header += struct.pack("<HHHHHHH", 1, 1, 0, 0, 1, 0, 0)
    header += struct.pack("<IIIIIIIIIII", cat_off, var_off, 0, 0, 0, 0, cat_names_off, var_names_off,
                          rpc_off, 0, 0)
    assert len(header) == header_size
    return header + categories + variables + category_names + variable_names + rpc, rpc_off


def wave_bank(waves):
    entries, data = b"", b""
    for wave in waves:
        fmt = 0 | (1 << 2) | (RATE << 5) | (2 << 23) | (1 << 31)  # PCM, mono, 16-bit
        entries += struct.pack("<IIIIII", (len(wave) // 2) << 4, fmt, len(data), len(wave), 0, 0)
        data += wave
    bank = struct.pack("<II64sIIIIQ", 0, len(waves), name(BANK, 64), 24, 64, 4, 0, 0)
    bank_off = 52
    entries_off = bank_off + len(bank)
    data_off = entries_off + len(entries)
    header = struct.pack("<4sIIIIIIIIIIII", b"WBND", 46, 44, bank_off, len(bank), entries_off,
                         len(entries), data_off, 0, data_off, 0, data_off, len(data))
    return header + bank + entries + data


def sound_bank(rpc_off):
    header_size = 74
    bank_name_off = header_size
    wave_names_off = bank_name_off + 64
    cues_off = wave_names_off + 64
    sounds_off = cues_off + 5 * len(CUES)
    cues, sounds = b"", b""
    # Every sound (flag 0x02: has an RPC block) names the distance curve; volume 0 dB, category 0
    # "Default".
    rpc = struct.pack("<HBI", 7, 1, rpc_off)
    for index, (cue, freq, seconds, loop) in enumerate(CUES):
        offset = sounds_off + len(sounds)
        cues += struct.pack("<BI", 0x04, offset)
        if not loop:
            sounds += struct.pack("<BHBhBHHB", 0x02, 0, VOLUME_0DB, 0, 0, 0, index, 0) + rpc
        else:
            # complex sound, one track whose one event plays the wave looping for ever (255)
            sound = struct.pack("<BHBhBHB", 0x03, 0, VOLUME_0DB, 0, 0, 0, 1) + rpc
            events_off = offset + len(sound) + 9
            sounds += sound + struct.pack("<BIHH", VOLUME_0DB, events_off, 0, 0)
            sounds += struct.pack("<BIHBBHBBHH", 1, 1, 0, 0xFF, 0, index, 0, 255, 0, 0)
    cue_names_off = sounds_off + len(sounds)
    cue_names = b"".join(name(cue[0]) for cue in CUES)
    header = struct.pack("<4sHHHQB", b"SDBK", 46, 43, 0, 0, 1)
    header += struct.pack("<HHHHBHHH", len(CUES), 0, 0, len(CUES), 1, len(CUES), len(cue_names), 0)
    header += struct.pack("<IIIIIIIIII", cues_off, 0, cue_names_off, 0, 0, 0, wave_names_off, 0, 0,
                          sounds_off)
    assert len(header) == header_size
    return header + name("Sound Bank", 64) + name(BANK, 64) + cues + sounds + cue_names


def main():
    out = sys.argv[1]
    os.makedirs(out, exist_ok=True)
    settings, rpc_off = global_settings()
    files = {
        "sfx.xgs": settings,
        "Wave Bank.xwb": wave_bank([tone(f, s, loop) for _, f, s, loop in CUES]),
        "Sound Bank.xsb": sound_bank(rpc_off),
    }
    for filename, data in files.items():
        with open(os.path.join(out, filename), "wb") as f:
            f.write(data)


if __name__ == "__main__":
    main()
