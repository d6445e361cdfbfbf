/*
 * Parses Wavefront OBJ text into an indexed triangle mesh. LoadStream first rewrites the text into
 * comma-separated records with no comments or carriage returns. It then splits each record into
 * tokens and collects positions, normals, texture coordinates and faces into raw lists. Faces are
 * fan-triangulated, and MergeVertex turns each distinct v/vt/vn reference into one output vertex,
 * with optional generated normals. All working state lives in fields reset at the start of each
 * load, so one instance serves one load at a time.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Torrarex.GameEngine.Core;
using Torrarex.GameEngine.Rendering;
using System.Globalization;
using Torrarex.GameEngine.Maths;
using Torrarex.GameEngine.Rendering.Models;
using Torrarex.SharpDXEngine.Rendering.Core;
using Torrarex.SharpDXEngine.Rendering.Geometry;
using Torrarex.SharpDXEngine.Rendering.Vertices;

namespace Torrarex.SharpDXEngine.Rendering.Models
{
    /// <summary>
    /// Holds one face record: the raw vertex reference tokens after "f", such as "1/2/3", in file
    /// order.
    /// </summary>
    internal class Face
    {
        public List<string> VertDefs;

        public Face()
        {
            VertDefs = new List<string>();
        }
    }

    public class ObjModelLoader : IModelLoader
    {
        /// <summary>
        /// Raw attribute lists in the order the file declares them; face references index into
        /// these.
        /// </summary>
        private List<Vector3> Positions;
        private List<Vector3> Normals;
        private List<Vector2> UVs;
        /// <summary>
        /// Parallel lists with one entry per output vertex: entry k of each belongs to the vertex
        /// whose index is k.
        /// </summary>
        private List<Vector3> VertexPositions;
        private List<Vector3> VertexNormals;
        private List<Vector2> VertexUVs;
        private List<Face> Faces;
        private List<VertexPositionNormalTexture> Vertices;
        private List<ushort> Indices;
        /// <summary>
        /// Maps a face token string to the output index already created for it, so repeated
        /// references share one vertex.
        /// </summary>
        private Dictionary<string, ushort> IndexMap;
        private ModelLoadingOptions Options;
        /// <summary>
        /// The invariant culture keeps "1.5" parsing as one and a half whatever the device locale.
        /// </summary>
        private readonly CultureInfo FloatCulture = CultureInfo.InvariantCulture;
        private const NumberStyles FloatStyle = NumberStyles.Float;

        /// <summary>
        /// Opens the named file from the asset source and parses it through LoadStream once the
        /// stream arrives.
        /// </summary>
        public void Load(string filename, ModelLoadingOptions options, ModelLoaderCallback callback)
        {
            var fileManager = Win10.Core.Storage.Obsolete.FileManager.Current;
            fileManager.OpenStream(filename, Win10.Core.Storage.Obsolete.FileSource.Assets, Win10.Core.Storage.Obsolete.OpenMode.Read, (fn, fileStream) => {
                LoadStream(fileStream, options, callback);
            });
        }
        
        public void LoadStream(Stream fileStream, ModelLoadingOptions options, ModelLoaderCallback callback)
        {
            Positions = new List<Vector3>();
            Normals = new List<Vector3>();
            UVs = new List<Vector2>();

            VertexPositions = new List<Vector3>();
            VertexNormals = new List<Vector3>();
            VertexUVs = new List<Vector2>();
            Faces = new List<Face>();

            Vertices = new List<VertexPositionNormalTexture>();
            Indices = new List<ushort>();
            IndexMap = new Dictionary<string, ushort>();

            Options = options ?? new ModelLoadingOptions();

            //open obj file
            string streamContent;
            // Disposing the reader also closes the caller's stream, which is not touched again
            // after this.
            using(var reader = new StreamReader(fileStream))
                streamContent = reader.ReadToEnd();


            // First-pass state. lineStart is true after whitespace or a line break, and ignoreLine
            // stays true until the current line has produced a token. count ends as the most
            // tokens on any line and sizes the token array.
            var fileContent = new StringBuilder(streamContent.Length);
            int pos = -1;
            var lineStart = true;
            var ignoreLine = true;
            var count = 1;
            var columnCount = 1;

            //Convert file to raw values we can read, strip comments, convert whitespace into column seperators
            //and remove lines that contain conent we don't support.
            while (++pos < streamContent.Length)
            {
                var c = streamContent[pos];
                switch (c)
                {
                    case '\r':
                        //discard, CR only 
                        break;
                    // Advances to the next line break and steps back one, so the next iteration
                    // still emits that break and the record ends normally.
                    case '#':
                        //skip comment
                        do
                        {
                        } while (++pos < streamContent.Length && streamContent[pos] != '\n');
                        pos--;
                        ignoreLine = true;
                        lineStart = true;
                        columnCount = 1;
                        break;
                    case '\t':
                    case ' ':
                        lineStart = true;
                        break;
                    case '\n':
                        lineStart = true;
                        ignoreLine = true;
                        columnCount = 1;
                        fileContent.Append(c);
                        break;
                    default:
                        // Every token after the first on its line gets a comma in front. For
                        // example, "f 1/1/1 2/2/2 3/3/3" becomes "f,1/1/1,2/2/2,3/3/3" with count
                        // 4. Leading or repeated whitespace adds nothing.
                        if (lineStart && !ignoreLine)
                        {
                            count = System.Math.Max(count, ++columnCount);
                            fileContent.Append(',');
                        }

                        ignoreLine = false;
                        lineStart = false;
                        fileContent.Append(c);
                        break;
                }
            }

            //Parse file
            var tokens = new string[count];
            var buffer = new StringBuilder(8);
            pos = -1;
            var tokenIndex = 0;

            // Runs one position past the end and treats it as a line break, so a last record
            // without a trailing newline is still parsed.
            while (++pos <= fileContent.Length)
            {
                var c = pos < fileContent.Length ? fileContent[pos] : '\n';
                switch (c)
                {
                    case ',':
                        tokens[tokenIndex] = buffer.ToString();
                        buffer.Clear();
                        tokenIndex++;
                        break;
                    case '\n':
                        tokens[tokenIndex] = buffer.ToString();
                        buffer.Clear();

                        // Keywords other than these four are ignored, as are blank lines, whose
                        // first token is empty.
                        switch (tokens[0])
                        {
                            case "v":
                                //Add vertex
                                Positions.Add(ReadVector3(ref tokens));
                                break;
                            case "vn":
                                //Add vertex normal
                                Normals.Add(ReadVector3(ref tokens));
                                break;
                            case "vt":
                                //Add texture coord
                                UVs.Add(ReadVector2(ref tokens));
                                break;
                            case "f":
                                //Add face
                                Faces.Add(ReadFace(ref tokens));
                                break;
                        }

                        //Prepare for next record
                        tokenIndex = 0;
                        // Clearing to null matters because ReadFace stops at the first null, so
                        // tokens from a longer earlier record cannot leak into the next one.
                        for (var i = 0; i < tokens.Length; i++)
                            tokens[i] = null;
                        buffer.Clear();
                        break;
                    default:
                        buffer.Append(c);
                        break;
                }
            }

            //Normalise the normals
            for (var i = 0; i < Normals.Count; i++)
                Normals[i] = Vector3.Normalize(Normals[i]);

            //Correlate vertices with faces, fine tune attributes depending on Merging method
            foreach (var face in Faces)
            {
                //Faces can have more than 3 vertices in them,
                //fans come in very handy for this scenario :-)
                for (var i = 1; i < face.VertDefs.Count - 1; i++)
                {
                    // A face with n references gives n - 2 triangles, each ordered (i+1, 0, i), a
                    // rotation of the file's order; inverted winding gives (i, 0, i+1). A quad 1 2
                    // 3 4 yields 3 1 2 and 4 1 3, or 2 1 3 and 3 1 4 when inverted. The first
                    // argument only picks the default UV.
                    var i1 = MergeVertex(0, face, Options.InvertWinding ? i : i + 1);
                    var i2 = MergeVertex(1, face, 0);
                    var i3 = MergeVertex(2, face, Options.InvertWinding ? i + 1 : i);

                    if (Options.GenerateNormals)
                    {
                        var p0 = VertexPositions[i1];
                        var p1 = VertexPositions[i2];
                        var p2 = VertexPositions[i3];
                        // The face normal follows the triangle's index order and is added to all
                        // three corners. Normalising on output turns each sum into an unweighted
                        // average of the faces around that merged vertex. Positions here are
                        // already scaled.
                        var n = Vector3.Normalize(Vector3.Cross((p1 - p0), (p2 - p0)));

                        //VertexNormals list should be same size as VertexPositions, and indexed the same.
                        VertexNormals[i1] = VertexNormals[i1] + n;
                        VertexNormals[i2] = VertexNormals[i2] + n;
                        VertexNormals[i3] = VertexNormals[i3] + n;
                    }
                }
            }

            //Convert to engine vertex format (override inbuilt normals with calculated normals)
            for (var i = 0; i < VertexNormals.Count; i++)
                Vertices.Add(new VertexPositionNormalTexture(VertexPositions[i], Vector3.Normalize(VertexNormals[i]), VertexUVs[i]));

            //pass return value back to caller
            var model = new SharpDXModel(Vertices.ToArray(), Indices.ToArray());
            callback?.Invoke(model);
        }

        /// <summary>
        /// Supplies a UV by corner role when a reference has no vt: role 0 gets (0, 1), role 1 gets
        /// (0.5, 0), and any other role gets (1, 1). A merged vertex keeps whichever UV its first
        /// use gave it.
        /// </summary>
        private void GetDefaultUV (int idx, out Vector2 result)
        {
            if (idx == 0)
                result = new Vector2(0.0f, 1.0f);
            else if (idx == 1)
                result = new Vector2(0.5f, 0.0f);
            else
                result = new Vector2(1.0f, 1.0f);
        }

        /// <summary>
        /// Returns the output index for one face reference and appends it to Indices. The vertex is
        /// created the first time its exact string appears: "1/2/3" and "1/2/3" share one vertex,
        /// while "1/2/3" and "1//3" do not.
        /// </summary>
        private int MergeVertex(int vertIndex, Face face, int faceVertIndex)
        {
            ushort existingIndex;
            var compoundIndex = face.VertDefs[faceVertIndex];
            if (IndexMap.ContainsKey(compoundIndex))     //Merge vertices based on v/vt/vn compound index
                //Common to share texture maps and normals across edges. 
                existingIndex = IndexMap[compoundIndex];
            else
            {
                // The new vertex takes the current count as its index, so at most 65536 distinct
                // vertices fit.
                existingIndex = IndexMap[compoundIndex] = checked((ushort)VertexPositions.Count);   //indices are 16-bit: more vertices fail rather than wrap

                // "7//2" splits into "7", "" and "2", so an empty middle segment keeps the default
                // UV.
                var segments = compoundIndex.Split("/".ToCharArray());
                var vertex = Vector3.Zero;
                var normal = Vector3.Zero;
                var uv = Vector2.Zero;
                GetDefaultUV(vertIndex, out uv);

                var valueCount = segments.Count();
                int index;
                if (valueCount > 0)
                {
                    index = int.Parse(segments[0]);
                    // Every raw list is complete before faces are merged, so a negative index
                    // counts back from the end of the whole file. With 8 positions, -1 gives 7 and
                    // 3 gives 2.
                    index = index < 0 ? (Positions.Count + index) : index - 1;   //obj uses negative and 1 based indexes (i wish it didn't)
                    vertex = Positions[index] * Options.Scale;
                }
                if (valueCount > 1 && segments[1] != string.Empty)
                {
                    index = int.Parse(segments[1]);
                    index = index < 0 ? (UVs.Count + index) : index - 1;   //obj uses negative and 1 based indexes (i wish it didn't)
                    uv = UVs[index];
                }
                // File normals are read only when normals are not being generated; otherwise the
                // vertex normal starts at zero for accumulation.
                if (valueCount > 2 && segments[2] != string.Empty && !Options.GenerateNormals)
                {
                    index = int.Parse(segments[2]);
                    index = index < 0 ? (Normals.Count + index) : index - 1;   //obj uses negative and 1 based indexes (i wish it didn't)
                    normal = Normals[index];
                }

                VertexPositions.Add(vertex);
                VertexNormals.Add(normal);
                VertexUVs.Add(uv);
            }
            Indices.Add(existingIndex);
            return existingIndex;
        }

        /// <summary>
        /// Tokens 1 and 2 hold the components. A component that is null in the token array, or that
        /// does not parse, reads as 0.
        /// </summary>
        private Vector2 ReadVector2(ref string[] t)
        {
            float x, y;
            float.TryParse(t[1], FloatStyle, FloatCulture, out x);
            float.TryParse(t[2], FloatStyle, FloatCulture, out y);

            return new Vector2(x, y);
        }

        /// <summary>
        /// Reuses ReadVector2 for x and y and adds token 3 as z; any further token, such as a w, is
        /// ignored.
        /// </summary>
        private Vector3 ReadVector3(ref string[] t)
        {
            var v2 = ReadVector2(ref t);
            float z;
            float.TryParse(t[3], FloatStyle, FloatCulture, out z);

            return new Vector3(v2, z);
        }

        /// <summary>
        /// Copies the tokens after the keyword up to the first null, which marks the end of the
        /// current record.
        /// </summary>
        private Face ReadFace(ref string[] tokens)
        {
            var f = new Face();
            for (int i = 1; i < tokens.Length; i++)
            {
                if (tokens[i] == null)
                    break;
                f.VertDefs.Add(tokens[i]);
            }
            return f;
        }
    }
}
