// Stands in for mgfxc's effect writer (mgfxc needs Wine here): writes an effect in MonoGame's MGFX
// version 10 format for the OpenGL profile, whose shaders are GLSL text, as MonoGame 3.8.3's Effect reads it.
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace MM25D.ContentPipeline
{
    internal sealed class ParameterInfo
    {
        public const byte ScalarClass = 0, VectorClass = 1, MatrixClass = 2, ObjectClass = 3, StructClass = 4;
        public const byte VoidType = 0, SingleType = 3, Texture2DType = 7;

        public string Name = "";
        public byte Class;
        public byte Type;
        public byte Rows;
        public byte Columns;
        public float[] Defaults = new float[0];
        public int ElementCount;
        public List<ParameterInfo> Members = new List<ParameterInfo>();

        // float4 registers taken in a constant buffer: one a column for matrices, else one.
        public int Registers
        {
            get { return Class == MatrixClass ? Columns : 1; }
        }
    }

    internal sealed class ConstantBufferInfo
    {
        public string Name;
        public int Size;
        public List<(int Parameter, int Offset)> Parameters = new List<(int, int)>();
    }

    internal sealed class ShaderInfo
    {
        public bool IsVertexShader;
        public string Code;
        public List<(string Name, int Parameter)> Samplers = new List<(string, int)>();
        public List<int> ConstantBuffers = new List<int>();
        public List<(string Name, byte Usage, byte Index)> Attributes = new List<(string, byte, byte)>();
    }

    internal sealed class TechniqueInfo
    {
        public string Name;
        public int VertexShader;
        public int PixelShader;
    }

    internal sealed class EffectInfo
    {
        public List<ParameterInfo> Parameters = new List<ParameterInfo>();
        public List<ConstantBufferInfo> ConstantBuffers = new List<ConstantBufferInfo>();
        public List<ShaderInfo> Shaders = new List<ShaderInfo>();
        public List<TechniqueInfo> Techniques = new List<TechniqueInfo>();
    }

    internal static class MgfxWriter
    {
        private const byte Version = 10;
        private const byte OpenGLProfile = 0;

        public static byte[] Write(EffectInfo effect)
        {
            byte[] body = WriteBody(effect);
            using (MemoryStream stream = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                writer.Write(Encoding.ASCII.GetBytes("MGFX"));
                writer.Write(Version);
                writer.Write(OpenGLProfile);
                // The effect key is the run-time cache key: it must differ between different effects.
                writer.Write(Fnv1a(body));
                writer.Write(body);
                writer.Flush();
                return stream.ToArray();
            }
        }

        private static byte[] WriteBody(EffectInfo effect)
        {
            using (MemoryStream stream = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                writer.Write(effect.ConstantBuffers.Count);
                foreach (ConstantBufferInfo buffer in effect.ConstantBuffers)
                {
                    writer.Write(buffer.Name);
                    writer.Write((short)buffer.Size);
                    writer.Write(buffer.Parameters.Count);
                    foreach ((int parameter, int offset) in buffer.Parameters)
                    {
                        writer.Write(parameter);
                        writer.Write((ushort)offset);
                    }
                }
                writer.Write(effect.Shaders.Count);
                foreach (ShaderInfo shader in effect.Shaders)
                {
                    WriteShader(writer, shader);
                }
                WriteParameters(writer, effect.Parameters);
                writer.Write(effect.Techniques.Count);
                foreach (TechniqueInfo technique in effect.Techniques)
                {
                    writer.Write(technique.Name);
                    // Techniques get no annotations, where mgfxc carries those declared in the
                    // effect source.
                    writer.Write(0);
                    // One pass, with no render states of its own: the game sets them on the device.
                    writer.Write(1);
                    writer.Write("P0");
                    writer.Write(0);
                    writer.Write(technique.VertexShader);
                    writer.Write(technique.PixelShader);
                    writer.Write(false);
                    writer.Write(false);
                    writer.Write(false);
                }
                writer.Write(Encoding.ASCII.GetBytes("MGFX"));
                writer.Flush();
                return stream.ToArray();
            }
        }

        private static void WriteShader(BinaryWriter writer, ShaderInfo shader)
        {
            writer.Write(shader.IsVertexShader);
            byte[] code = Encoding.ASCII.GetBytes(shader.Code);
            writer.Write(code.Length);
            writer.Write(code);
            writer.Write((byte)shader.Samplers.Count);
            for (int slot = 0; slot < shader.Samplers.Count; slot++)
            {
                // A fixed sampler type is written for every sampler, whereas mgfxc writes the type
                // each sampler is declared with.
                writer.Write((byte)0);
                writer.Write((byte)slot);
                writer.Write((byte)slot);
                // No sampler state: the game's GraphicsDevice.SamplerStates stay in force.
                writer.Write(false);
                writer.Write(shader.Samplers[slot].Name);
                writer.Write((byte)shader.Samplers[slot].Parameter);
            }
            writer.Write((byte)shader.ConstantBuffers.Count);
            foreach (int buffer in shader.ConstantBuffers)
            {
                writer.Write((byte)buffer);
            }
            writer.Write((byte)shader.Attributes.Count);
            foreach ((string name, byte usage, byte index) in shader.Attributes)
            {
                writer.Write(name);
                writer.Write(usage);
                writer.Write(index);
                // The location is looked up at link time.
                writer.Write((short)0);
            }
        }

        private static void WriteParameters(BinaryWriter writer, List<ParameterInfo> parameters)
        {
            writer.Write(parameters.Count);
            foreach (ParameterInfo parameter in parameters)
            {
                writer.Write(parameter.Class);
                writer.Write(parameter.Type);
                writer.Write(parameter.Name);
                // The semantic is always empty and the annotation count zero, whereas mgfxc copies
                // the parameter's semantic and annotations from the effect source.
                writer.Write("");
                writer.Write(0);
                writer.Write(parameter.Rows);
                writer.Write(parameter.Columns);
                List<ParameterInfo> elements = new List<ParameterInfo>();
                for (int i = 0; i < parameter.ElementCount; i++)
                {
                    elements.Add(new ParameterInfo
                    {
                        Class = parameter.Class,
                        Type = parameter.Type,
                        Rows = parameter.Rows,
                        Columns = parameter.Columns,
                        Defaults = parameter.Defaults,
                        Members = parameter.Members
                    });
                }
                WriteParameters(writer, elements);
                WriteParameters(writer, parameter.Members);
                if (elements.Count == 0 && parameter.Members.Count == 0 && parameter.Type == ParameterInfo.SingleType)
                {
                    for (int i = 0; i < parameter.Rows * parameter.Columns; i++)
                    {
                        writer.Write(i < parameter.Defaults.Length ? parameter.Defaults[i] : 0f);
                    }
                }
            }
        }

        private static int Fnv1a(byte[] data)
        {
            uint hash = 2166136261;
            foreach (byte b in data)
            {
                hash = (hash ^ b) * 16777619;
            }
            return (int)hash;
        }
    }
}
