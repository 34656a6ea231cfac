// Stand-in for MonoGame's effect compiler, which needs Wine and Windows' shader compiler.
// It packs one GLSL fragment shader and its named float parameters into the .xnb that
// MonoGame's OpenGL runtime loads (MGFX version 10). The shader keeps SpriteBatch's own
// vertex shader, reads the sprite from ps_s0 and its parameters from ps_uniforms_vec4, one
// register per row, in the order the parameters are given.
using System;
using System.IO;
using System.Text;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;

public class PackEffect : Task
{
    [Required]
    public string Source { get; set; }

    [Required]
    public string Output { get; set; }

    /// <summary>Names separated by spaces; a matrix is written name:4x4.</summary>
    public string Parameters { get; set; }

    public override bool Execute()
    {
        string glsl = File.ReadAllText(Source);
        string[] names = (Parameters ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

        MemoryStream block = new MemoryStream();
        BinaryWriter w = new BinaryWriter(block);

        w.Write(Encoding.ASCII.GetBytes("MGFX"));
        w.Write((byte)10);
        w.Write((byte)0);
        w.Write(Key(glsl + Parameters));

        // Constant buffer: every parameter starts on its own register.
        int registers = 0;
        int[] rows = new int[names.Length];
        int[] columns = new int[names.Length];
        for (int i = 0; i < names.Length; i++)
        {
            string[] parts = names[i].Split(':');
            names[i] = parts[0];
            rows[i] = columns[i] = 1;
            if (parts.Length > 1)
            {
                string[] size = parts[1].Split('x');
                rows[i] = int.Parse(size[0]);
                columns[i] = int.Parse(size[1]);
            }
            registers += rows[i];
        }
        w.Write(names.Length > 0 ? 1 : 0);
        if (names.Length > 0)
        {
            w.Write("ps_uniforms_vec4");
            w.Write((short)(registers * 16));
            w.Write(names.Length);
            for (int i = 0, register = 0; i < names.Length; register += rows[i], i++)
            {
                w.Write(i);
                w.Write((ushort)(register * 16));
            }
        }

        // One pixel shader with the sprite's sampler, bound to the texture parameter last.
        w.Write(1);
        w.Write(false);
        byte[] code = Encoding.UTF8.GetBytes(glsl);
        w.Write(code.Length);
        w.Write(code);
        w.Write((byte)1);
        w.Write((byte)0);
        w.Write((byte)0);
        w.Write((byte)0);
        w.Write(false);
        w.Write("ps_s0");
        w.Write((byte)names.Length);
        w.Write((byte)(names.Length > 0 ? 1 : 0));
        if (names.Length > 0)
            w.Write((byte)0);
        w.Write((byte)0);

        w.Write(names.Length + 1);
        for (int i = 0; i < names.Length; i++)
        {
            w.Write((byte)(rows[i] > 1 ? 2 : 0));
            w.Write((byte)3);
            w.Write(names[i]);
            w.Write("");
            w.Write(0);
            w.Write((byte)rows[i]);
            w.Write((byte)columns[i]);
            w.Write(0);
            w.Write(0);
            for (int v = 0; v < rows[i] * columns[i]; v++)
                w.Write(0f);
        }
        w.Write((byte)3);
        w.Write((byte)7);
        w.Write("Texture");
        w.Write("");
        w.Write(0);
        w.Write((byte)0);
        w.Write((byte)0);
        w.Write(0);
        w.Write(0);

        w.Write(1);
        w.Write("Technique1");
        w.Write(0);
        w.Write(1);
        w.Write("Pass1");
        w.Write(0);
        w.Write(-1);
        w.Write(0);
        w.Write(false);
        w.Write(false);
        w.Write(false);

        w.Write(Encoding.ASCII.GetBytes("MGFX"));
        w.Flush();

        const string reader = "Microsoft.Xna.Framework.Content.EffectReader, MonoGame.Framework";
        MemoryStream xnb = new MemoryStream();
        BinaryWriter x = new BinaryWriter(xnb);
        x.Write(Encoding.ASCII.GetBytes("XNBd"));
        x.Write((byte)5);
        x.Write((byte)1);
        x.Write(0);
        x.Write((byte)1);
        x.Write(reader);
        x.Write(0);
        x.Write((byte)0);
        x.Write((byte)1);
        x.Write((int)block.Length);
        x.Write(block.ToArray());
        x.Flush();
        x.Seek(6, SeekOrigin.Begin);
        x.Write((int)xnb.Length);

        Directory.CreateDirectory(Path.GetDirectoryName(Output));
        File.WriteAllBytes(Output, xnb.ToArray());
        return true;
    }

    // The runtime caches effects by this key, so each shader text gets its own.
    static int Key(string text)
    {
        uint hash = 2166136261;
        foreach (char c in text)
            hash = (hash ^ c) * 16777619;
        return (int)hash;
    }
}
