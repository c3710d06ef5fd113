using System.Collections.Generic;
using System.IO;
using System.Text;

namespace PlaceholderContent
{
    /// <summary>
    /// The game's two effects, as MGFX (version 10, OpenGL profile) holding GLSL written by hand in the
    /// form MonoGame's OpenGL code expects: constant buffers are vec4 uniform arrays named
    /// vs_uniforms_vec4 / ps_uniforms_vec4 (matrices stored one column per vec4, as EffectParameter
    /// transposes them), vertex shaders end with the posFixup lines, vertex inputs are vs_v0.. bound by
    /// usage, and sprite pixel shaders read SpriteBatch's varyings vFrontColor and vTexCoord0, so a
    /// pass without a vertex shader runs on SpriteBatch's own.
    /// </summary>
    static class Effects
    {
        const string Header = "#ifdef GL_ES\nprecision highp float;\nprecision mediump int;\n#endif\n";
        const string PosFixup =
            "\tgl_Position.y = gl_Position.y * posFixup.y;\n" +
            "\tgl_Position.xy += posFixup.zw * gl_Position.ww;\n" +
            "\tgl_Position.z = gl_Position.z * 2.0 - gl_Position.w;\n";

        // AlphaMapVS: the snow field. The screen grid is moved by World then ViewProj; each pixel takes
        // Texture lit by LightTexture. With HeightMap set (the snow layer) the alpha map in AlphaTexture
        // (white where towers melted the snow) makes the snow clear; without it (the ground) it is solid.
        const string AlphaMapVertex = Header +
            "uniform vec4 vs_uniforms_vec4[8];\nuniform vec4 posFixup;\n" +
            "attribute vec4 vs_v0;\nattribute vec4 vs_v1;\nvarying vec4 vTexCoord0;\n" +
            "void main()\n{\n\tvec4 world;\n" +
            "\tworld.x = dot(vs_v0, vs_uniforms_vec4[0]);\n\tworld.y = dot(vs_v0, vs_uniforms_vec4[1]);\n" +
            "\tworld.z = dot(vs_v0, vs_uniforms_vec4[2]);\n\tworld.w = dot(vs_v0, vs_uniforms_vec4[3]);\n" +
            "\tgl_Position.x = dot(world, vs_uniforms_vec4[4]);\n\tgl_Position.y = dot(world, vs_uniforms_vec4[5]);\n" +
            "\tgl_Position.z = dot(world, vs_uniforms_vec4[6]);\n\tgl_Position.w = dot(world, vs_uniforms_vec4[7]);\n" +
            "\tvTexCoord0 = vs_v1;\n" + PosFixup + "}\n";

        const string AlphaMapPixel = Header +
            "uniform vec4 ps_uniforms_vec4[1];\nuniform sampler2D ps_s0;\nuniform sampler2D ps_s1;\nuniform sampler2D ps_s2;\n" +
            "varying vec4 vTexCoord0;\n" +
            "void main()\n{\n" +
            "\tvec4 colour = texture2D(ps_s0, vTexCoord0.xy);\n" +
            "\tvec4 light = texture2D(ps_s1, vTexCoord0.xy);\n" +
            "\tfloat melted = texture2D(ps_s2, vTexCoord0.xy).r;\n" +
            "\tcolour.rgb *= 0.75 + 0.5 * light.rgb;\n" +
            "\tcolour.a = mix(1.0, 1.0 - clamp(melted, 0.0, 1.0), ps_uniforms_vec4[0].x);\n" +
            "\tgl_FragColor = colour;\n}\n";

        // RenderAlpha: a sprite drawn as its alpha alone, tinted by the sprite colour (territory and light masks).
        const string RenderAlphaPixel = Header +
            "uniform sampler2D ps_s0;\nvarying vec4 vFrontColor;\nvarying vec4 vTexCoord0;\n" +
            "void main()\n{\n\tgl_FragColor = vFrontColor * texture2D(ps_s0, vTexCoord0.xy).a;\n}\n";

        // RenderSwipe: a sprite shown only where AlphaTexture's grey level is at most normalizedTime (a clock wipe).
        const string RenderSwipePixel = Header +
            "uniform vec4 ps_uniforms_vec4[1];\nuniform sampler2D ps_s0;\nuniform sampler2D ps_s1;\n" +
            "varying vec4 vFrontColor;\nvarying vec4 vTexCoord0;\n" +
            "void main()\n{\n" +
            "\tvec4 colour = texture2D(ps_s0, vTexCoord0.xy) * vFrontColor;\n" +
            "\tfloat order = texture2D(ps_s1, vTexCoord0.xy).r;\n" +
            "\tgl_FragColor = colour * step(order, ps_uniforms_vec4[0].y);\n}\n";

        // SpriteBatch: a textured, coloured quad moved by MatrixTransform.
        const string SpriteVertex = Header +
            "uniform vec4 vs_uniforms_vec4[4];\nuniform vec4 posFixup;\n" +
            "attribute vec4 vs_v0;\nattribute vec4 vs_v1;\nattribute vec4 vs_v2;\n" +
            "varying vec4 vFrontColor;\nvarying vec4 vTexCoord0;\n" +
            "void main()\n{\n" +
            "\tgl_Position.x = dot(vs_v0, vs_uniforms_vec4[0]);\n\tgl_Position.y = dot(vs_v0, vs_uniforms_vec4[1]);\n" +
            "\tgl_Position.z = dot(vs_v0, vs_uniforms_vec4[2]);\n\tgl_Position.w = dot(vs_v0, vs_uniforms_vec4[3]);\n" +
            "\tvFrontColor = vs_v1;\n\tvTexCoord0 = vs_v2;\n" + PosFixup + "}\n";

        const string SpritePixel = Header +
            "uniform sampler2D ps_s0;\nvarying vec4 vFrontColor;\nvarying vec4 vTexCoord0;\n" +
            "void main()\n{\n\tgl_FragColor = texture2D(ps_s0, vTexCoord0.xy) * vFrontColor;\n}\n";

        public static void WriteAll(string folder)
        {
            // AlphaBlend. Parameters: 0 World, 1 ViewProj, 2 HeightMap, 3 normalizedTime, 4 Texture, 5 LightTexture, 6 AlphaTexture.
            Mgfx alpha = new Mgfx();
            alpha.Matrix("World");
            alpha.Matrix("ViewProj");
            alpha.Scalar("HeightMap", 1); // EffectParameterType.Bool
            alpha.Scalar("normalizedTime", 3); // EffectParameterType.Single
            alpha.Texture("Texture");
            alpha.Texture("LightTexture");
            alpha.Texture("AlphaTexture");
            int vsBuffer = alpha.ConstantBuffer("vs_uniforms_vec4", 128, new[] { 0, 1 }, new[] { 0, 64 });
            int psBuffer = alpha.ConstantBuffer("ps_uniforms_vec4", 16, new[] { 2, 3 }, new[] { 0, 4 });
            int mapVertex = alpha.VertexShader(AlphaMapVertex, vsBuffer, Attribute.Position, Attribute.TexCoord);
            int mapPixel = alpha.PixelShader(AlphaMapPixel, psBuffer, new Sampler(4, true), new Sampler(5, true), new Sampler(6, true));
            int renderAlpha = alpha.PixelShader(RenderAlphaPixel, -1, new Sampler(4, false));
            int renderSwipe = alpha.PixelShader(RenderSwipePixel, psBuffer, new Sampler(4, false), new Sampler(6, true));
            alpha.Technique("AlphaMapVS", mapVertex, mapPixel);
            alpha.Technique("RenderAlpha", -1, renderAlpha);
            alpha.Technique("RenderSwipe", -1, renderSwipe);
            alpha.Save(folder, "AlphaBlend");

            // SpriteEffect. Parameters: 0 MatrixTransform, 1 Texture.
            Mgfx sprite = new Mgfx();
            sprite.Matrix("MatrixTransform");
            sprite.Texture("Texture");
            int spriteBuffer = sprite.ConstantBuffer("vs_uniforms_vec4", 64, new[] { 0 }, new[] { 0 });
            int spriteVertex = sprite.VertexShader(SpriteVertex, spriteBuffer, Attribute.Position, Attribute.Color, Attribute.TexCoord);
            int spritePixel = sprite.PixelShader(SpritePixel, -1, new Sampler(1, false));
            sprite.Technique("SpriteBatch", spriteVertex, spritePixel);
            sprite.Save(folder, "SpriteEffect");
        }
    }

    enum Attribute
    {
        Position = 0,   // VertexElementUsage values
        Color = 1,
        TexCoord = 2
    }

    /// <summary>A sampler of a pixel shader: the parameter it takes its texture from; LinearClamp or the device's state.</summary>
    struct Sampler
    {
        public Sampler(int parameter, bool clamp)
        {
            Parameter = parameter;
            Clamp = clamp;
        }

        public int Parameter;
        public bool Clamp;
    }

    /// <summary>
    /// An MGFX effect as Effect.ReadEffect and Shader's constructor read it: header (signature, version
    /// 10, profile 0 = OpenGL, effect key), constant buffers, shaders, parameters, techniques, signature.
    /// </summary>
    class Mgfx
    {
        private readonly MemoryStream buffers = new MemoryStream(), shaders = new MemoryStream(),
                                      parameters = new MemoryStream(), techniques = new MemoryStream();
        private int bufferCount, shaderCount, parameterCount, techniqueCount;

        public void Matrix(string name)
        {
            BinaryWriter w = Parameter(2, 3, name, 4, 4); // EffectParameterClass.Matrix, EffectParameterType.Single
            w.Write(new byte[16 * 4]);
        }

        public void Scalar(string name, byte type)
        {
            BinaryWriter w = Parameter(0, type, name, 1, 1); // EffectParameterClass.Scalar; OpenGL keeps even a bool as a float
            w.Write(0f);
        }

        public void Texture(string name)
        {
            Parameter(3, 7, name, 0, 0); // EffectParameterClass.Object, EffectParameterType.Texture2D
        }

        private BinaryWriter Parameter(byte parameterClass, byte type, string name, byte rows, byte columns)
        {
            BinaryWriter w = new BinaryWriter(parameters, Encoding.UTF8);
            w.Write(parameterClass);
            w.Write(type);
            w.Write(name);
            w.Write(""); // semantic
            w.Write(0); // annotations
            w.Write(rows);
            w.Write(columns);
            w.Write(0); // elements
            w.Write(0); // struct members
            parameterCount++;
            return w;
        }

        public int ConstantBuffer(string name, short size, int[] parameterIndexes, int[] offsets)
        {
            BinaryWriter w = new BinaryWriter(buffers, Encoding.UTF8);
            w.Write(name);
            w.Write(size);
            w.Write(parameterIndexes.Length);
            for (int i = 0; i < parameterIndexes.Length; i++)
            {
                w.Write(parameterIndexes[i]);
                w.Write((ushort)offsets[i]);
            }
            return bufferCount++;
        }

        public int VertexShader(string glsl, int constantBuffer, params Attribute[] inputs)
        {
            BinaryWriter w = Shader(true, glsl);
            w.Write((byte)0); // samplers
            WriteBuffers(w, constantBuffer);
            w.Write((byte)inputs.Length);
            for (int i = 0; i < inputs.Length; i++)
            {
                w.Write("vs_v" + i);
                w.Write((byte)inputs[i]);
                w.Write((byte)0); // usage index
                w.Write((short)0); // location, found when linked
            }
            return shaderCount++;
        }

        public int PixelShader(string glsl, int constantBuffer, params Sampler[] samplers)
        {
            BinaryWriter w = Shader(false, glsl);
            w.Write((byte)samplers.Length);
            for (int slot = 0; slot < samplers.Length; slot++)
            {
                w.Write((byte)0); // SamplerType.Sampler2D
                w.Write((byte)slot); // texture slot
                w.Write((byte)slot); // sampler slot
                w.Write(samplers[slot].Clamp);
                if (samplers[slot].Clamp)
                {
                    w.Write(new byte[] { 1, 1, 1 }); // TextureAddressMode.Clamp for U, V, W
                    w.Write(new byte[] { 0, 0, 0, 0 }); // border colour
                    w.Write((byte)0); // TextureFilter.Linear
                    w.Write(4); // max anisotropy
                    w.Write(0); // max mip level
                    w.Write(0f); // mip LOD bias
                }
                w.Write("ps_s" + slot);
                w.Write((byte)samplers[slot].Parameter);
            }
            WriteBuffers(w, constantBuffer);
            w.Write((byte)0); // vertex inputs
            return shaderCount++;
        }

        private BinaryWriter Shader(bool vertex, string glsl)
        {
            BinaryWriter w = new BinaryWriter(shaders, Encoding.UTF8);
            byte[] code = Encoding.ASCII.GetBytes(glsl);
            w.Write(vertex);
            w.Write(code.Length);
            w.Write(code);
            return w;
        }

        private static void WriteBuffers(BinaryWriter w, int constantBuffer)
        {
            if (constantBuffer < 0)
            {
                w.Write((byte)0);
            }
            else
            {
                w.Write((byte)1);
                w.Write((byte)constantBuffer);
            }
        }

        /// <summary>A technique of one pass without render states; -1 leaves that stage as it is.</summary>
        public void Technique(string name, int vertexShader, int pixelShader)
        {
            BinaryWriter w = new BinaryWriter(techniques, Encoding.UTF8);
            w.Write(name);
            w.Write(0); // annotations
            w.Write(1); // passes
            w.Write(""); // pass name
            w.Write(0); // annotations
            w.Write(vertexShader);
            w.Write(pixelShader);
            w.Write(false); // blend state
            w.Write(false); // depth-stencil state
            w.Write(false); // rasterizer state
            techniqueCount++;
        }

        public void Save(string folder, string asset)
        {
            MemoryStream body = new MemoryStream();
            BinaryWriter b = new BinaryWriter(body, Encoding.UTF8);
            b.Write(bufferCount);
            b.Write(buffers.ToArray());
            b.Write(shaderCount);
            b.Write(shaders.ToArray());
            b.Write(parameterCount);
            b.Write(parameters.ToArray());
            b.Write(techniqueCount);
            b.Write(techniques.ToArray());
            b.Write(Encoding.ASCII.GetBytes("MGFX"));

            // The effect key names the effect in the device's effect cache: a hash of its body.
            int key = 17;
            foreach (byte x in body.ToArray())
            {
                key = unchecked(key * 31 + x);
            }

            Xnb xnb = new Xnb();
            BinaryWriter w = xnb.Body;
            xnb.Object(w, Xnb.EffectReader);
            w.Write(10 + (int)body.Length);
            w.Write(Encoding.ASCII.GetBytes("MGFX"));
            w.Write((byte)10);
            w.Write((byte)0);
            w.Write(key);
            w.Write(body.ToArray());
            xnb.Save(folder, asset);
        }
    }
}
