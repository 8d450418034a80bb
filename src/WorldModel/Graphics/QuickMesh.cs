/*
 * Keeps a growable triangle mesh in parallel CPU arrays (positions, normals, colors, polygon-id
 * colors, indices), alongside five OpenGL buffer names generated at construction and deleted in
 * Dispose. AddPolygon splits a fan of points into triangles and appends three unshared vertices
 * per triangle at the logical end of the arrays. It records that slot range as a QuickPolygon and
 * returns the polygon's index. The Update methods take that index and rewrite colors, ids or
 * positions in the same slots, so a polygon's range never moves or changes length. Each write sets
 * dirty flags for the arrays it touched; this class never clears them or uploads data.
 */
using System;
using System.Collections.Generic;
using OpenTK.Graphics.OpenGL;
using OpenGLTest3;


namespace WorldModel.Graphics
{
    public class QuickMesh : IDisposable
    {
        //QuickMesh allows to quickly create meshes.
        //At creation time, trinagles are added until the mesh is done.
        //Later, the colors can be changed, but not the mesh start and end!!!

        public class QuickPolygon
        {
            /// <summary>
            /// First vertex slot of the polygon in every parallel array; VertexCount slots follow
            /// it, three per triangle.
            /// </summary>
            public int VertexOffset { get; set; }
            public int VertexCount { get; set; }
        }

        public int GlPositionsBufferId;
        public int GlNormalsBufferId;
        public int GlColorsBufferId;
        public int GlElementsBufferId;
        public int GlPolygonIdsBufferId;

        /// <summary>
        /// Indexed by the value AddPolygon returns; entries are only appended, never removed.
        /// </summary>
        public List<QuickPolygon> Polygons;

        public GLColorRgbaUbyte[] Colors = new GLColorRgbaUbyte[0];
        public Vector3d[] Normals = new Vector3d[0];
        public Vector3d[] Positions = new Vector3d[0];
        public GLColorRgbaUbyte[] PolygonIds = new GLColorRgbaUbyte[0];
        public UInt32[] Elements = new UInt32[0];
        /// <summary>
        /// Array.Resize replaces these public arrays with new ones, so references to them taken
        /// before an AddPolygon call may point at the old arrays afterwards.
        /// </summary>
        public int BuffersPhysicalSize; //Physically in RAM
        /// <summary>
        /// Next free vertex slot; it only grows, three per added triangle.
        /// </summary>
        public int BuffersLogicalSize;  //Virtually in RAM. How many slots we use. If > than buffers physical size, we need to expand.


        /// <summary>
        /// Twelve bytes, the tightly packed stride for three float components.
        /// </summary>
        public const int GlVector3dSizeInBytes = sizeof(float) * 3;

        public const VertexPointerType GlVertexPointerType = VertexPointerType.Float;
        public const int GlVertexStride = GlVector3dSizeInBytes;

        public const NormalPointerType GlNormalPointerType = NormalPointerType.Float;
        public const int GlNormalStride = GlVector3dSizeInBytes;

        public const ColorPointerType GlColorPointerType = ColorPointerType.UnsignedByte;
        /// <summary>
        /// Four unsigned bytes per color, matching the four byte channels written to Colors and
        /// PolygonIds.
        /// </summary>
        public const int GlColorStride = sizeof(byte) * 4;

        public const PrimitiveType GlPrimitiveType = PrimitiveType.Triangles;

        public const DrawElementsType GlDrawElementsType = DrawElementsType.UnsignedInt;

        /// <summary>
        /// Set by the write methods to say which CPU array changed; this class never resets them.
        /// </summary>
        public bool IsColorBufferDirty { get; set; }
        public bool IsPositionBufferDirty { get; set; }
        public bool IsNormalBufferDirty { get; set; }
        public bool IsElementBufferDirty { get; set; }
        public bool IsPolygonIdBufferDirty { get; set; }

        public bool IsVisible { get; set; }
        public bool HasPolygonIds { get; set; }


        /// <summary>
        /// GL.GenBuffer needs a current OpenGL context, so construct only on a thread where one is
        /// current. expectedPolygons only presizes the polygon list.
        /// </summary>
        public QuickMesh(Int32 expectedPolygons = 100)
        {
            //Create the buffers
            GlColorsBufferId = GL.GenBuffer();
            GlNormalsBufferId = GL.GenBuffer();
            GlPositionsBufferId = GL.GenBuffer();
            GlElementsBufferId = GL.GenBuffer();
            GlPolygonIdsBufferId = GL.GenBuffer();

            //Create the polygon registry
            Polygons = new List<QuickPolygon>(expectedPolygons);
            IsVisible = true;
            HasPolygonIds = false;
        }

        public void UpdatePolygonColor(int polygonIndex, System.Drawing.Color newColor)
        {
            UpdatePolygonColor(polygonIndex, newColor.A, newColor.R, newColor.G, newColor.B);
        }

        public void UpdatePolygonColor(int polygonIndex, Byte a, Byte r, Byte g, Byte b)
        {
            // Steps one triangle (three vertex slots) at a time; a five-point fan has 9 slots, so
            // i takes 0, 3, 6.
            for (var i = 0; i < Polygons[polygonIndex].VertexCount; i += /* stride */3)
            {
                WriteTriangleColor(Polygons[polygonIndex].VertexOffset + i, a, r, g, b);
            }

            IsColorBufferDirty = true;
        }

        public void UpdatePolygonId(int polygonIndex, int newId)
        {
            //Update the CPU vert buffer
            for (var i = 0; i < Polygons[polygonIndex].VertexCount; i += /* stride */3)
            {
                WriteTrianglePolygonId(Polygons[polygonIndex].VertexOffset + i, (UInt32)newId);
            }

            IsPolygonIdBufferDirty = true;
        }

        /// <summary>
        /// Rewrites the triangles of an existing polygon from a new fan of the same length, and
        /// recomputes their normals.
        /// </summary>
        public void UpdatePolygonPosition(int polygonIndex, Vector3d[] fanPoints)
        {
            //Update the CPU buffers
            if ((fanPoints.Length - 2) * 3 != Polygons[polygonIndex].VertexCount)
            {
                throw new Exception("Cannot change number of fan points when updating polygon position");
            }

            for (UInt32 fanPointOffset = 1; fanPointOffset < fanPoints.Length - 1; fanPointOffset++)
            {
                // Triangle k = fanPointOffset-1 starts at slot VertexOffset + 3k.
                WriteTrianglePositionAndNormals(Polygons[polygonIndex].VertexOffset + (Int32)(fanPointOffset - 1) * 3, ref fanPoints, fanPointOffset);
            }

            IsPositionBufferDirty = true;
            IsNormalBufferDirty = true;
        }

        /// <summary>
        /// Fan triangulation: n points give n-2 triangles (0, i, i+1) sharing point 0. Fewer than
        /// three points write no triangles.
        /// </summary>
        public int AddPolygon(Vector3d[] fanPoints, byte a, byte r, byte g, byte b, UInt32 id = 0)
        {
            var newPolygon = new QuickPolygon()
                {
                    VertexCount = (fanPoints.Length - 2) * 3, //3 vertices per triangle
                    VertexOffset = BuffersLogicalSize
                };

            Polygons.Add(newPolygon);

            //Resize RAM buffers if needed;
            while (BuffersPhysicalSize < BuffersLogicalSize + newPolygon.VertexCount)
            {
                BuffersPhysicalSize = (Int32)((BuffersPhysicalSize + 100) * 1.5);

                //Now resize the buffers
                Array.Resize(ref Positions, BuffersPhysicalSize);
                Array.Resize(ref Colors, BuffersPhysicalSize);
                Array.Resize(ref Normals, BuffersPhysicalSize);
                Array.Resize(ref Elements, BuffersPhysicalSize);
                Array.Resize(ref PolygonIds, BuffersPhysicalSize);
            }

            //Fill ram buffers with triangle data.
            for (uint fanPointOffset = 1; fanPointOffset < fanPoints.Length - 1; fanPointOffset++)
            {
                WriteTriangleColor(BuffersLogicalSize, a, r, g, b);
                WriteTrianglePositionAndNormals(BuffersLogicalSize, ref fanPoints, fanPointOffset);
                WriteTriangleElements(BuffersLogicalSize);
                WriteTrianglePolygonId(BuffersLogicalSize, id);
                BuffersLogicalSize += 3;
            }

            IsColorBufferDirty = true;
            IsElementBufferDirty = true;
            IsPositionBufferDirty = true;
            IsNormalBufferDirty = true;
            IsPolygonIdBufferDirty = true;

            // Index into Polygons, to pass to the Update methods.
            return Polygons.Count - 1;
        }

        /// <summary>
        /// Copies the three fan corners into the slots and sets each vertex normal to its own
        /// position scaled by 1.1; a corner at (1, 0, 0) gets the normal (1.1, 0, 0).
        /// </summary>
        private void WriteTrianglePositionAndNormals(Int32 bufferOffset, ref Vector3d[] fanPoints, uint fanPointOffset)
        {
            Positions[bufferOffset] = fanPoints[0];
            Positions[bufferOffset + 1] = fanPoints[fanPointOffset];
            Positions[bufferOffset + 2] = fanPoints[fanPointOffset + 1];

            Normals[bufferOffset].X = Positions[bufferOffset].X * 1.1f;
            Normals[bufferOffset].Y = Positions[bufferOffset].Y * 1.1f;
            Normals[bufferOffset].Z = Positions[bufferOffset].Z * 1.1f;
            Normals[bufferOffset + 1].X = Positions[bufferOffset + 1].X * 1.1f;
            Normals[bufferOffset + 1].Y = Positions[bufferOffset + 1].Y * 1.1f;
            Normals[bufferOffset + 1].Z = Positions[bufferOffset + 1].Z * 1.1f;
            Normals[bufferOffset + 2].X = Positions[bufferOffset + 2].X * 1.1f;
            Normals[bufferOffset + 2].Y = Positions[bufferOffset + 2].Y * 1.1f;
            Normals[bufferOffset + 2].Z = Positions[bufferOffset + 2].Z * 1.1f;
        }


        private void WriteTriangleColor(int offset, Byte a, Byte r, Byte g, Byte b)
        {
            Colors[offset].A = Colors[offset + 1].A = Colors[offset + 2].A = a;

            Colors[offset].R = Colors[offset + 1].R = Colors[offset + 2].R = r;

            Colors[offset].G = Colors[offset + 1].G = Colors[offset + 2].G = g;

            Colors[offset].B = Colors[offset + 1].B = Colors[offset + 2].B = b;
        }

        /// <summary>
        /// Vertices are never shared between triangles, so each index equals its slot number.
        /// </summary>
        private void WriteTriangleElements(Int32 offset)
        {
            Elements[offset] = (UInt32)offset;
            Elements[offset + 1] = (UInt32)(offset + 1);
            Elements[offset + 2] = (UInt32)(offset + 2);
        }

        private void WriteTrianglePolygonId(Int32 offset, UInt32 id)
        {
            // The id is turned into a Byte4 whose four byte channels are copied to all three
            // vertices of the triangle.
            var finalColor = new Byte4(id);

            PolygonIds[offset].A = PolygonIds[offset + 1].A = PolygonIds[offset + 2].A = finalColor.A;

            PolygonIds[offset].R = PolygonIds[offset + 1].R = PolygonIds[offset + 2].R = finalColor.R;

            PolygonIds[offset].G = PolygonIds[offset + 1].G = PolygonIds[offset + 2].G = finalColor.G;

            PolygonIds[offset].B = PolygonIds[offset + 1].B = PolygonIds[offset + 2].B = finalColor.B;
        }

        #region IDisposable Members

        /// <summary>
        /// Deletes only the GL buffer names; the CPU arrays and polygon list stay as they are.
        /// Needs the same current GL context as the constructor.
        /// </summary>
        public void Dispose()
        {
            GL.DeleteBuffer(GlPositionsBufferId);
            GL.DeleteBuffer(GlElementsBufferId);
            GL.DeleteBuffer(GlNormalsBufferId);
            GL.DeleteBuffer(GlColorsBufferId);
            GL.DeleteBuffer(GlPolygonIdsBufferId);
        }

        #endregion

    }
}
