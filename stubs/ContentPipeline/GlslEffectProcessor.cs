// Stands in for MonoGame's EffectProcessor (it runs mgfxc, which needs Wine here): packs a .glfx
// description and its hand-written GLSL files into an MGFX (OpenGL) effect, as CompiledEffectContent.
//
// .glfx lines ('#' starts a comment line):
//   parameter <name> <float|float2|float3|float4|float4x4|texture2d> [default values]
//   parameter <name> struct[<count>] <member>:<type> ...
//   vertexshader|pixelshader <name> <glsl file> [names to #define]
//   technique <name> <vertex shader name or -> <pixel shader name>
// Each shader gets the parameters its GLSL names as #defines over a vec4 uniform array, textures as
// sampler2D uniforms, and its vertex attributes from their names: `attribute vec4 Position0;` is
// usage Position, index 0.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;
using Microsoft.Xna.Framework.Content.Pipeline.Processors;
using Microsoft.Xna.Framework.Graphics;

namespace MM25D.ContentPipeline
{
    /// <summary>
    /// MonoGame's EffectProcessor compiles HLSL through mgfxc and has DebugMode and Defines
    /// properties. This processor has neither, so the only #defines are the names listed on a
    /// shader line of the .glfx.
    /// </summary>
    [ContentProcessor(DisplayName = "GLSL Effect Processor - MM25D")]
    public class GlslEffectProcessor : ContentProcessor<EffectContent, CompiledEffectContent>
    {
        private static readonly Regex _attribute = new Regex(@"^\s*attribute\s+\w+\s+([A-Za-z]+)(\d+)\s*;", RegexOptions.Multiline);

        private static readonly Regex _comment = new Regex(@"//[^\n]*|/\*.*?\*/", RegexOptions.Singleline);

        public override CompiledEffectContent Process(EffectContent input, ContentProcessorContext context)
        {
            string folder = Path.GetDirectoryName(input.Identity.SourceFilename);
            EffectInfo effect = new EffectInfo();
            Dictionary<string, int> shaders = new Dictionary<string, int>();
            string[] lines = input.EffectCode.Split('\n');
            for (int n = 0; n < lines.Length; n++)
            {
                string[] f = lines[n].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (f.Length == 0 || f[0].StartsWith("#"))
                {
                    continue;
                }
                try
                {
                    switch (f[0])
                    {
                        case "parameter":
                            effect.Parameters.Add(ParseParameter(f));
                            break;
                        case "vertexshader":
                        case "pixelshader":
                            string file = Path.Combine(folder, f[2]);
                            context.AddDependency(file);
                            shaders.Add(f[1], effect.Shaders.Count);
                            effect.Shaders.Add(BuildShader(effect, f[0] == "vertexshader", File.ReadAllText(file), f[3..]));
                            break;
                        case "technique":
                            effect.Techniques.Add(new TechniqueInfo
                            {
                                Name = f[1],
                                VertexShader = f[2] == "-" ? -1 : shaders[f[2]],
                                PixelShader = shaders[f[3]]
                            });
                            break;
                        default:
                            throw new FormatException("unknown keyword " + f[0]);
                    }
                }
                catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is KeyNotFoundException || e is ArgumentException)
                {
                    throw new InvalidContentException("Line " + (n + 1) + ": " + e.Message, input.Identity, e);
                }
            }
            // The result is always an OpenGL-profile effect, whatever the target platform, while
            // MonoGame's EffectProcessor picks the shader profile from the platform being built.
            return new CompiledEffectContent(MgfxWriter.Write(effect));
        }

        private static ParameterInfo ParseParameter(string[] f)
        {
            ParameterInfo parameter = ParseType(f[2]);
            parameter.Name = f[1];
            if (parameter.Class == ParameterInfo.StructClass)
            {
                for (int i = 3; i < f.Length; i++)
                {
                    string[] member = f[i].Split(':');
                    ParameterInfo info = ParseType(member[1]);
                    info.Name = member[0];
                    parameter.Members.Add(info);
                }
            }
            else
            {
                parameter.Defaults = Array.ConvertAll(f[3..], s => float.Parse(s, CultureInfo.InvariantCulture));
            }
            return parameter;
        }

        private static ParameterInfo ParseType(string type)
        {
            if (type == "float")
            {
                return new ParameterInfo { Class = ParameterInfo.ScalarClass, Type = ParameterInfo.SingleType, Rows = 1, Columns = 1 };
            }
            if (type == "float2" || type == "float3" || type == "float4")
            {
                return new ParameterInfo { Class = ParameterInfo.VectorClass, Type = ParameterInfo.SingleType, Rows = 1, Columns = (byte)(type[5] - '0') };
            }
            if (type == "float4x4")
            {
                return new ParameterInfo { Class = ParameterInfo.MatrixClass, Type = ParameterInfo.SingleType, Rows = 4, Columns = 4 };
            }
            if (type == "texture2d")
            {
                return new ParameterInfo { Class = ParameterInfo.ObjectClass, Type = ParameterInfo.Texture2DType };
            }
            Match array = Regex.Match(type, @"^struct\[(\d+)\]$");
            if (array.Success)
            {
                return new ParameterInfo { Class = ParameterInfo.StructClass, Type = ParameterInfo.VoidType, ElementCount = int.Parse(array.Groups[1].Value) };
            }
            throw new FormatException("unknown type " + type);
        }

        private static ShaderInfo BuildShader(EffectInfo effect, bool isVertexShader, string source, string[] defines)
        {
            ShaderInfo shader = new ShaderInfo { IsVertexShader = isVertexShader };
            StringBuilder head = new StringBuilder();
            foreach (string define in defines)
            {
                head.Append("#define ").Append(define).Append(" 1\n");
            }
            // Vertex and pixel shaders link into one program, so their uniform arrays need different names.
            ConstantBufferInfo buffer = new ConstantBufferInfo { Name = isVertexShader ? "vs_uniforms_vec4" : "ps_uniforms_vec4" };
            StringBuilder names = new StringBuilder();
            string code = _comment.Replace(source, " ");
            int register = 0;
            for (int i = 0; i < effect.Parameters.Count; i++)
            {
                ParameterInfo parameter = effect.Parameters[i];
                if (!Regex.IsMatch(code, @"\b" + Regex.Escape(parameter.Name) + @"\b"))
                {
                    continue;
                }
                if (parameter.Type == ParameterInfo.Texture2DType)
                {
                    shader.Samplers.Add((parameter.Name, i));
                    head.Append("uniform sampler2D ").Append(parameter.Name).Append(";\n");
                    continue;
                }
                buffer.Parameters.Add((i, register * 16));
                names.Append("#define ").Append(parameter.Name).Append(' ').Append(Register(buffer.Name, register, parameter)).Append('\n');
                register += parameter.Registers;
            }
            if (register > 0)
            {
                buffer.Size = register * 16;
                shader.ConstantBuffers.Add(effect.ConstantBuffers.Count);
                effect.ConstantBuffers.Add(buffer);
                head.Append("uniform vec4 ").Append(buffer.Name).Append('[').Append(register).Append("];\n").Append(names);
            }
            if (isVertexShader)
            {
                foreach (Match m in _attribute.Matches(code))
                {
                    VertexElementUsage usage = Enum.Parse<VertexElementUsage>(m.Groups[1].Value);
                    shader.Attributes.Add((m.Groups[1].Value + m.Groups[2].Value, (byte)usage, byte.Parse(m.Groups[2].Value)));
                }
            }
            shader.Code = head.Append("#line 1\n").Append(source).ToString();
            return shader;
        }

        // The GLSL expression for a parameter held from register `first` on. Matrices are stored
        // transposed (a register a column), so `v * matrix` in GLSL is XNA's Vector4.Transform(v, matrix).
        private static string Register(string array, int first, ParameterInfo parameter)
        {
            string r = array + "[" + first + "]";
            switch (parameter.Class)
            {
                case ParameterInfo.ScalarClass:
                    return r + ".x";
                case ParameterInfo.VectorClass:
                    return parameter.Columns == 4 ? r : r + ".xyzw".Substring(0, parameter.Columns + 1);
                case ParameterInfo.MatrixClass:
                    return "mat4(" + r + ", " + array + "[" + (first + 1) + "], " + array + "[" + (first + 2) + "], " + array + "[" + (first + 3) + "])";
                default:
                    throw new FormatException("parameter " + parameter.Name + " cannot be used in GLSL");
            }
        }
    }
}
