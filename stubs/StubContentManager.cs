//
// Stand-in for MonoGame's content build (see README): effects from Content/name.fx with one plain
// GLSL pair for every pass, models a blank unit cube, textures a blank 1x1 white.
//

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Eg07
{
    public class StubContentManager : ContentManager
    {
        const string vertexShader = "uniform vec4 wvp[4]; uniform vec4 posFixup;\n" +
            "attribute vec4 Position; attribute vec3 Normal; varying vec3 normal;\n" +
            "void main() { gl_Position = Position * mat4(wvp[0], wvp[1], wvp[2], wvp[3]);\n" +
            "normal = Normal; gl_Position.y = gl_Position.y * posFixup.y; gl_Position.xy += posFixup.zw * gl_Position.ww;\n" +
            "gl_Position.z = gl_Position.z * 2.0 - gl_Position.w; }";
        const string pixelShader = "varying vec3 normal; void main() { gl_FragColor = vec4(normalize(normal) * 0.5 + 0.5, 1.0); }";

        public StubContentManager(IServiceProvider services) : base(services) { }

        GraphicsDevice Device
        {
            get { return ((IGraphicsDeviceService)ServiceProvider.GetService(typeof(IGraphicsDeviceService))).GraphicsDevice; }
        }

        /// <summary>
        /// MonoGame's ContentManager reads built .xnb files and caches each asset by name,
        /// returning the same object on repeated loads; this stub keeps no cache and builds a new
        /// object on every call, and for any type other than Effect, Model or TextureCube it
        /// returns a Texture2D, so loading anything else fails at the cast.
        /// </summary>
        public override T Load<T>(string assetName)
        {
            if (typeof(T) == typeof(Effect))
                return (T)(object)new Effect(Device, Mgfx(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, RootDirectory, assetName + ".fx"))));
            if (typeof(T) == typeof(Model))
                return (T)(object)Cube();
            Color[] white = { Color.White };
            if (typeof(T) == typeof(TextureCube))
            {
                TextureCube cube = new TextureCube(Device, 1, false, SurfaceFormat.Color);
                foreach (CubeMapFace face in Enum.GetValues(typeof(CubeMapFace)))
                    cube.SetData(face, white);
                return (T)(object)cube;
            }
            Texture2D tex = new Texture2D(Device, 1, 1);
            tex.SetData(white);
            return (T)(object)tex;
        }

        /// <summary>
        /// Unlike an effect built from the .fx, these bytes keep only its parameter, technique and
        /// pass names: every parameter starts at zero, every pass runs the same two GLSL shaders
        /// with no blend, depth or rasterizer state, and only WorldViewProj feeds a shader.
        /// </summary>
        static byte[] Mgfx(string fx)
        {
            fx = Regex.Replace(fx, "//.*", "");
            string top = fx;
            while (top != (top = Regex.Replace(top, @"\{[^{}]*\}", ";"))) { }
            var parameters = Regex.Matches(top, @"\b(float4x4|float[234]?|bool|int|texture|TextureCube)\s+(\w+(\s*,\s*\w+)*)\s*;")
                .SelectMany(m => m.Groups[2].Value.Split(',').Select(n => new { Type = m.Groups[1].Value, Name = n.Trim() })).ToList();
            var techniques = Regex.Matches(fx, @"technique\s+(\w+)\s*\{((?:[^{}]|\{[^{}]*\})*)\}");

            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            w.Write("MGFX".ToCharArray());
            w.Write((byte)10);
            w.Write((byte)0);
            w.Write(fx.GetHashCode());
            // one constant buffer, wvp, holding WorldViewProj for the vertex shader
            w.Write(1);
            w.Write("wvp");
            w.Write((short)64);
            w.Write(1);
            w.Write(parameters.FindIndex(p => p.Name == "WorldViewProj"));
            w.Write((ushort)0);

            w.Write(2);
            WriteShader(w, true, vertexShader);
            w.Write((byte)1);
            w.Write((byte)0);
            w.Write((byte)2);
            foreach (VertexElementUsage usage in new[] { VertexElementUsage.Position, VertexElementUsage.Normal })
            {
                w.Write(usage.ToString());
                w.Write((byte)usage);
                w.Write((byte)0);
                w.Write((short)usage);
            }
            WriteShader(w, false, pixelShader);
            w.Write((byte)0);
            w.Write((byte)0);

            w.Write(parameters.Count);
            foreach (var p in parameters)
            {
                bool tex = p.Type.ToLower().StartsWith("texture");
                int rows = p.Type == "float4x4" ? 4 : tex ? 0 : 1;
                int cols = tex ? 0 : p.Type.Length > 5 ? p.Type[5] - '0' : 1;
                w.Write((byte)(tex ? EffectParameterClass.Object : rows > 1 ? EffectParameterClass.Matrix
                    : cols > 1 ? EffectParameterClass.Vector : EffectParameterClass.Scalar));
                w.Write((byte)(p.Type == "bool" ? EffectParameterType.Bool : p.Type == "int" ? EffectParameterType.Int32
                    : !tex ? EffectParameterType.Single : p.Type == "TextureCube" ? EffectParameterType.TextureCube : EffectParameterType.Texture2D));
                w.Write(p.Name);
                w.Write("");
                w.Write(0);
                w.Write((byte)rows);
                w.Write((byte)cols);
                w.Write(0);
                w.Write(0);
                for (int i = 0; i < rows * cols; i++)
                    w.Write(0f);
            }

            w.Write(techniques.Count);
            foreach (Match t in techniques)
            {
                w.Write(t.Groups[1].Value);
                w.Write(0);
                MatchCollection passes = Regex.Matches(t.Groups[2].Value, @"pass\s+(\w+)");
                w.Write(passes.Count);
                foreach (Match p in passes)
                {
                    w.Write(p.Groups[1].Value);
                    w.Write(0);
                    w.Write(0);
                    w.Write(1);
                    w.Write(false);
                    w.Write(false);
                    w.Write(false);
                }
            }
            w.Write("MGFX".ToCharArray());
            return ms.ToArray();
        }

        static void WriteShader(BinaryWriter w, bool vertex, string glsl)
        {
            w.Write(vertex);
            w.Write(glsl.Length);
            w.Write(Encoding.ASCII.GetBytes(glsl));
            w.Write((byte)0);
        }

        Model Cube()
        {
            List<VertexPositionNormalTexture> vertices = new List<VertexPositionNormalTexture>();
            List<short> indices = new List<short>();
            foreach (Vector3 n in new[] { Vector3.Up, Vector3.Down, Vector3.Left, Vector3.Right, Vector3.Forward, Vector3.Backward })
            {
                Vector3 u = new Vector3(n.Y, n.Z, n.X), v = Vector3.Cross(n, u);
                // clockwise seen from outside, the front face under XNA's default culling
                indices.AddRange(new[] { 0, 2, 1, 0, 3, 2 }.Select(i => (short)(vertices.Count + i)));
                foreach (Vector2 t in new[] { Vector2.Zero, Vector2.UnitX, Vector2.One, Vector2.UnitY })
                    vertices.Add(new VertexPositionNormalTexture((n + (t.X * 2 - 1) * u + (t.Y * 2 - 1) * v) / 2, n, t));
            }
            VertexBuffer vb = new VertexBuffer(Device, typeof(VertexPositionNormalTexture), vertices.Count, BufferUsage.None);
            vb.SetData(vertices.ToArray());
            IndexBuffer ib = new IndexBuffer(Device, IndexElementSize.SixteenBits, indices.Count, BufferUsage.None);
            ib.SetData(indices.ToArray());
#pragma warning disable CS0618
            ModelMeshPart part = new ModelMeshPart { VertexBuffer = vb, IndexBuffer = ib, NumVertices = vertices.Count, PrimitiveCount = indices.Count / 3 };
#pragma warning restore CS0618
            ModelMesh mesh = new ModelMesh(Device, new List<ModelMeshPart> { part });
            return new Model(Device, new List<ModelBone>(), new List<ModelMesh> { mesh });
        }
    }
}
