# Replacement for MonoGame's effect compiler (mgfxc, which can't run here): packs each <name>.glsl of the
# source folder (GLSL vertex and pixel shader plus its parameter list) into <outdir>/<name>.xnb as MGFX v10.
#
# Source file: header comment lines "// param <Name> <type>" (matrix, float4, float2, float, int, bool,
# texture; "float4[N]" for an array) and "// technique <Name>" (default: the file name), then "#vertex" and
# "#pixel" sections (no "#vertex" section: the pixel shader alone, fed by SpriteBatch's vertex shader).
# Each parameter is one constant buffer uploaded to a uniform of its own; the packer declares it in every
# shader that names it, so the GLSL uses it by name (a matrix as mat4, a scalar as float, a float2 as vec2).
# Vertex attributes are found by name: inPosition, inColor, inTexCoord, inNormal.
# Usage, from src/: python3 ../stubs/mgfx_pack.py Content/fx <outdir>
import os
import re
import struct
import sys
import zlib

# type: (class, type, rows, columns); class 0 Scalar, 1 Vector, 2 Matrix, 3 Object; type 1 Bool, 2 Int32,
# 3 Single, 7 Texture2D
TYPES = {"matrix": (2, 3, 4, 4), "float4": (1, 3, 1, 4), "float2": (1, 3, 1, 2), "float": (0, 3, 1, 1),
         "int": (0, 2, 1, 1), "bool": (0, 1, 1, 1), "texture": (3, 7, 0, 0)}
# attribute name: (VertexElementUsage, usage index)
ATTRIBUTES = {"inPosition": (0, 0), "inColor": (1, 0), "inTexCoord": (2, 0), "inNormal": (3, 0)}


def string(s):
    data = s.encode("utf-8")
    n, out = len(data), b""
    while n >= 0x80:
        out += bytes([n & 0x7F | 0x80])
        n >>= 7
    return out + bytes([n]) + data


def declaration(name, kind, count):
    """The GLSL that declares a parameter, and the uniform (constant buffer) name it is uploaded to."""
    if kind == "texture":
        return "uniform sampler2D %s;\n" % name, None
    if count:
        return "uniform vec4 %s[%d];\n" % (name, count), name
    if kind == "float4":
        return "uniform vec4 %s;\n" % name, name
    if kind == "matrix":
        return ("uniform vec4 %s_c[4];\n#define %s mat4(%s_c[0], %s_c[1], %s_c[2], %s_c[3])\n"
                % ((name,) * 6), name + "_c")
    swizzle = ".xy" if kind == "float2" else ".x"
    return "uniform vec4 %s_c;\n#define %s %s_c%s\n" % (name, name, name, swizzle), name + "_c"


def parameter(kind, name, count=0):
    """One entry of the parameter list; an array has count elements of the kind."""
    cls, typ, rows, cols = TYPES[kind]
    out = struct.pack("<BB", cls, typ) + string(name) + string("") + struct.pack("<iBB", 0, rows, cols)
    out += struct.pack("<i", count) + b"".join(parameter(kind, "") for _ in range(count)) + struct.pack("<i", 0)
    if count == 0 and typ != 7:
        out += bytes(4 * rows * cols)  # default values 0.0
    return out


def pack(path, name):
    text = open(path).read()
    params = re.findall(r"^//\s*param\s+(\w+)\s+(\w+)(?:\[(\d+)\])?", text, re.M)
    technique = re.search(r"^//\s*technique\s+(\w+)", text, re.M)
    technique = technique.group(1) if technique else name
    sections = re.findall(r"^#(vertex|pixel)\n(.*?)(?=^#vertex|^#pixel|\Z)", text, re.M | re.S)
    stages = [(kind == "vertex", body) for kind, body in sections]

    cbuffers, cbindex = [], {}  # (uniform name, size in bytes, parameter index); uniform name: its index
    shaders = b""
    for vertex, body in stages:
        head, samplers, used = "", [], []
        for index, (pname, kind, count) in enumerate(params):
            if not re.search(r"\b%s\b" % pname, body):
                continue
            decl, uniform = declaration(pname, kind, int(count or 0))
            head += decl
            if uniform is None:
                samplers.append((pname, index))
                continue
            if uniform not in cbindex:
                cbindex[uniform] = len(cbuffers)
                cbuffers.append((uniform, (4 if kind == "matrix" else 1) * int(count or 1) * 16, index))
            used.append(cbindex[uniform])
        glsl = (head + body).encode("ascii")
        shaders += struct.pack("<?i", vertex, len(glsl)) + glsl
        shaders += struct.pack("<B", len(samplers))
        for unit, (sname, index) in enumerate(samplers):
            shaders += struct.pack("<BBB?", 0, unit, unit, False) + string(sname) + struct.pack("<B", index)
        shaders += struct.pack("<B", len(used)) + bytes(used)
        attributes = re.findall(r"^attribute\s+\w+\s+(\w+);", body, re.M) if vertex else []
        shaders += struct.pack("<B", len(attributes))
        for aname in attributes:
            shaders += string(aname) + struct.pack("<BBh", *ATTRIBUTES[aname], 0)

    body = struct.pack("<i", len(cbuffers))
    for uniform, size, index in cbuffers:
        body += string(uniform) + struct.pack("<hiiH", size, 1, index, 0)
    body += struct.pack("<i", len(stages)) + shaders
    body += struct.pack("<i", len(params))
    for pname, kind, count in params:
        body += parameter(kind, pname, int(count or 0))
    vs = [i for i, (vertex, _) in enumerate(stages) if vertex]
    ps = [i for i, (vertex, _) in enumerate(stages) if not vertex]
    body += struct.pack("<i", 1) + string(technique) + struct.pack("<ii", 0, 1) + string("")
    body += struct.pack("<iii???", 0, vs[0] if vs else -1, ps[0] if ps else -1, False, False, False)
    # The effect key only has to differ between effects (MonoGame caches effects by it).
    mgfx = b"MGFX" + struct.pack("<BBI", 10, 0, zlib.crc32(body)) + body + b"MGFX"

    # One reader, no shared resources, then the object of type 1 (that reader).
    content = b"\x01" + string("Microsoft.Xna.Framework.Content.EffectReader") + struct.pack("<i", 0)
    content += b"\x00\x01" + struct.pack("<i", len(mgfx)) + mgfx
    return b"XNBd" + struct.pack("<BBi", 5, 0, 10 + len(content)) + content


def main():
    src, out = sys.argv[1], sys.argv[2]
    os.makedirs(out, exist_ok=True)
    for file in sorted(os.listdir(src)):
        if file.endswith(".glsl"):
            name = file[:-5]
            with open(os.path.join(out, name + ".xnb"), "wb") as f:
                f.write(pack(os.path.join(src, file), name))


if __name__ == "__main__":
    main()
