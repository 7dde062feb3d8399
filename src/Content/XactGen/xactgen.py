#!/usr/bin/env python3
"""Writes blank XACT files (sounds.xgs, Wave Bank.xwb, Sound Bank.xsb) for MonoGame's
AudioEngine/WaveBank/SoundBank: category "Default", one silent PCM wave, and one simple
cue per name the game plays. Usage: python3 xactgen.py  (paths are relative to this file)."""
import os, re, struct

here = os.path.dirname(os.path.abspath(__file__))
src = os.path.join(here, '..', '..')
out = os.path.join(here, '..', 'xnb', 'Sound')

CUES = ['pew', 'plainPistol', 'IceShoot', 'TranqShoot', 'RocketFire', 'GrenadeShoot', 'MooHoleShoot',
        'MineShoot', 'OrangeSwing', 'ach', 'augh1', 'donttrankme', 'tranq1', 'ice crunch', 'clunk',
        'noooooo', 'CarEnter', 'CarEject', 'ItemPickup', 'big explosion', 'medium explosion', 'Splat']
# The title cue is whatever Main.currentslide's getter plays; read it from the source.
main = open(os.path.join(src, 'Main.cs'), encoding='utf-8-sig').read()
m = re.search(r'int\s+currentslide\s*\{\s*get.*?MooSound\.Play\(\s*"([^"]+)"', main, re.S)
if not m: raise SystemExit('title cue not found in Main.cs currentslide getter')
CUES.append(m.group(1))

RATE, SAMPLES = 44100, 4410          # 0.1 s of 16-bit mono silence
VOL0DB = 180                         # XACT volume byte for 0 dB
def name64(s): return s.encode().ljust(64, b'\0')
def put(name, data):
    with open(os.path.join(out, name), 'wb') as f: f.write(data)
os.makedirs(out, exist_ok=True)

# Global settings: 77-byte header, one category, no variables, RPCs or DSP presets.
cat = struct.pack('<BHHBHBB', 255, 0, 0, 0, 0xFFFF, VOL0DB, 2)   # max instances, fades, flags, parent, volume, public
names = b'Default\0'
o_cat = 77; o_names = o_cat + len(cat)
hdr = b'XGSF' + struct.pack('<HHHIIB7H11I', 46, 42, 0, 0, 0, 3, 1, 0, 0, 0, 0, 0, 0,
                            o_cat, o_names + len(names), 0, 0, 0, 0, o_names, o_names + len(names), 0, 0, 0)
put('sounds.xgs', hdr + cat + names)

# Wave bank (version 46): header, bank data, one 24-byte entry, PCM data.
pcm = bytes(SAMPLES * 2)
fmt = 0 | 1 << 2 | RATE << 5 | 2 << 23 | 1 << 31             # PCM, 1 channel, rate, block align 2, 16-bit
o_data, o_meta, o_wave = 52, 52 + 96, 52 + 96 + 24
segs = [(o_data, 96), (o_meta, 24), (o_wave, 0), (0, 0), (o_wave, len(pcm))]
hdr = b'WBND' + struct.pack('<II', 46, 44) + b''.join(struct.pack('<II', *s) for s in segs)
data = struct.pack('<II', 0, 1) + name64('Wave Bank') + struct.pack('<IIIIQ', 24, 64, 4, 0, 0)
meta = struct.pack('<IIIIII', SAMPLES << 4, fmt, 0, len(pcm), 0, 0)
put('Wave Bank.xwb', hdr + data + meta + pcm)

# Sound bank (version 43): header + name, wave bank names, cue names, simple cues, one shared sound.
cuenames = b''.join(c.encode() + b'\0' for c in CUES)
o_wb = 74 + 64; o_cn = o_wb + 64; o_cues = o_cn + len(cuenames); o_snd = o_cues + 5 * len(CUES)
hdr = b'SDBK' + struct.pack('<HHHIIBHHHHBHHH10I', 46, 43, 0, 0, 0, 1, len(CUES), 0, 0xFFFF, len(CUES), 1, 1,
                            len(cuenames), 0, o_cues, 0, o_cn, 0, 0, 0, o_wb, 0, 0, o_snd)
cues = b''.join(struct.pack('<BI', 4, o_snd) for _ in CUES)
sound = struct.pack('<BHBhBHHB', 0, 0, VOL0DB, 0, 0, 12, 0, 0)  # simple: category 0, track 0 of bank 0
put('Sound Bank.xsb', hdr + name64('Sound Bank') + name64('Wave Bank') + cuenames + cues + sound)
print('wrote %d cues to %s' % (len(CUES), os.path.normpath(out)))
