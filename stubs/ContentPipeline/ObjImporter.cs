// Stands in for MonoGame's Assimp-based model importers (OpenAssetImporter/FbxImporter), whose native
// libassimp cannot load on linux-arm64: reads Wavefront OBJ (v, vt, vn, f, o, g, usemtl, mtllib) into
// NodeContent/MeshContent. Each `o`/`g` becomes a mesh of that name, each `usemtl` a part whose material
// is named after it and carries the MTL file's map_Kd as its "Texture".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;

namespace MM25D.ContentPipeline
{
    [ContentImporter(".obj", DisplayName = "OBJ Importer - MM25D", DefaultProcessor = "ModelProcessor")]
    public class ObjImporter : ContentImporter<NodeContent>
    {
        private readonly List<Vector3> _positions = new List<Vector3>();
        private readonly List<Vector2> _texCoords = new List<Vector2>();
        private readonly List<Vector3> _normals = new List<Vector3>();
        private readonly Dictionary<string, string> _textureFiles = new Dictionary<string, string>();
        private readonly List<(string Material, List<int[]> Faces)> _parts = new List<(string, List<int[]>)>();
        private string _meshName;
        private string _material = "default";
        private ContentIdentity _identity;
        private NodeContent _root;

        public override NodeContent Import(string filename, ContentImporterContext context)
        {
            _positions.Clear();
            _texCoords.Clear();
            _normals.Clear();
            _textureFiles.Clear();
            _parts.Clear();
            _material = "default";
            _identity = new ContentIdentity(filename, nameof(ObjImporter));
            _root = new NodeContent { Name = Path.GetFileNameWithoutExtension(filename), Identity = _identity };
            _meshName = _root.Name;
            string[] lines = File.ReadAllLines(filename);
            for (int n = 0; n < lines.Length; n++)
            {
                string[] f = lines[n].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (f.Length == 0)
                {
                    continue;
                }
                // Any other keyword, including l and p lines, s and comment lines, matches no case
                // and is skipped, while Assimp's OBJ reader builds line and point primitives from
                // l and p.
                switch (f[0])
                {
                    case "v":
                        _positions.Add(new Vector3(Number(f, 1, n), Number(f, 2, n), Number(f, 3, n)));
                        break;
                    case "vt":
                        // OBJ counts v from the bottom of the image, XNA from the top.
                        _texCoords.Add(new Vector2(Number(f, 1, n), 1f - Number(f, 2, n)));
                        break;
                    case "vn":
                        _normals.Add(new Vector3(Number(f, 1, n), Number(f, 2, n), Number(f, 3, n)));
                        break;
                    case "f":
                        AddFace(f, n);
                        break;
                    case "o":
                    case "g":
                        FinishMesh();
                        _meshName = f.Length > 1 ? f[1] : _root.Name;
                        break;
                    case "usemtl":
                        _material = f.Length > 1 ? f[1] : "default";
                        break;
                    case "mtllib":
                        string mtl = Path.Combine(Path.GetDirectoryName(filename), lines[n].Trim().Substring(6).Trim());
                        context.AddDependency(mtl);
                        ReadMaterialLibrary(mtl);
                        break;
                }
            }
            FinishMesh();
            return _root;
        }

        private float Number(string[] fields, int index, int line)
        {
            if (index >= fields.Length)
            {
                throw new InvalidContentException("Too few numbers on line " + (line + 1) + ".", _identity);
            }
            return float.Parse(fields[index], CultureInfo.InvariantCulture);
        }

        private void ReadMaterialLibrary(string filename)
        {
            string material = null;
            // Only newmtl and map_Kd lines are read, so colours such as Kd and Ks and the other
            // maps, which Assimp's MTL reader loads, never reach the material.
            foreach (string line in File.ReadAllLines(filename))
            {
                string trimmed = line.Trim();
                if (trimmed.StartsWith("newmtl "))
                {
                    material = trimmed.Substring(7).Trim();
                }
                else if (trimmed.StartsWith("map_Kd ") && material != null)
                {
                    _textureFiles[material] = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(filename), trimmed.Substring(7).Trim()));
                }
            }
        }

        // A face is a fan of "v", "v/vt", "v//vn" or "v/vt/vn" corners; each corner is kept as
        // {position, texcoord, normal} indices (0-based, -1 when absent).
        private void AddFace(string[] f, int line)
        {
            if (_parts.Count == 0 || _parts[_parts.Count - 1].Material != _material)
            {
                _parts.Add((_material, new List<int[]>()));
            }
            List<int[]> faces = _parts[_parts.Count - 1].Faces;
            int[][] corners = new int[f.Length - 1][];
            for (int i = 1; i < f.Length; i++)
            {
                string[] refs = f[i].Split('/');
                corners[i - 1] = new int[]
                {
                    Index(refs, 0, _positions.Count, line),
                    Index(refs, 1, _texCoords.Count, line),
                    Index(refs, 2, _normals.Count, line)
                };
            }
            for (int i = 2; i < corners.Length; i++)
            {
                faces.Add(corners[0]);
                faces.Add(corners[i - 1]);
                faces.Add(corners[i]);
            }
        }

        private int Index(string[] refs, int slot, int count, int line)
        {
            if (slot >= refs.Length || refs[slot].Length == 0)
            {
                return -1;
            }
            int value = int.Parse(refs[slot], CultureInfo.InvariantCulture);
            int index = value < 0 ? count + value : value - 1;
            if (index < 0 || index >= count)
            {
                throw new InvalidContentException("Index " + value + " out of range on line " + (line + 1) + ".", _identity);
            }
            return index;
        }

        private void FinishMesh()
        {
            if (_parts.Count == 0)
            {
                return;
            }
            MeshBuilder builder = MeshBuilder.StartMesh(_meshName);
            // OBJ faces are counter-clockwise; XNA's front faces are clockwise.
            builder.SwapWindingOrder = true;
            int normalChannel = builder.CreateVertexChannel<Vector3>(VertexChannelNames.Normal(0));
            int uvChannel = builder.CreateVertexChannel<Vector2>(VertexChannelNames.TextureCoordinate(0));
            // MeshBuilder wants every position before the first triangle.
            Dictionary<int, int> meshPositions = new Dictionary<int, int>();
            foreach ((string material, List<int[]> faces) in _parts)
            {
                foreach (int[] corner in faces)
                {
                    if (!meshPositions.ContainsKey(corner[0]))
                    {
                        meshPositions.Add(corner[0], builder.CreatePosition(_positions[corner[0]]));
                    }
                }
            }
            bool missingNormals = false;
            foreach ((string material, List<int[]> faces) in _parts)
            {
                // A material of its own for every part, so that every part gets its own effect.
                BasicMaterialContent content = new BasicMaterialContent { Name = material, Identity = _identity };
                string texture;
                if (_textureFiles.TryGetValue(material, out texture))
                {
                    content.Texture = new ExternalReference<TextureContent>(texture);
                }
                builder.SetMaterial(content);
                foreach (int[] corner in faces)
                {
                    missingNormals |= corner[2] < 0;
                    builder.SetVertexChannelData(normalChannel, corner[2] < 0 ? Vector3.Zero : _normals[corner[2]]);
                    builder.SetVertexChannelData(uvChannel, corner[1] < 0 ? Vector2.Zero : _texCoords[corner[1]]);
                    builder.AddTriangleVertex(meshPositions[corner[0]]);
                }
            }
            MeshContent mesh = builder.FinishMesh();
            mesh.Identity = _identity;
            if (missingNormals)
            {
                // One corner without a normal is enough to recompute every normal of the mesh, the
                // file's own included, because the true argument overwrites existing normals.
                MeshHelper.CalculateNormals(mesh, true);
            }
            _root.Children.Add(mesh);
            _parts.Clear();
        }
    }
}
