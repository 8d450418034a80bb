/*
 * Holds one mesh's vertex attribute arrays next to the GL buffer and texture ids they belong to,
 * plus the primitive type used to draw them; it only stores data.
 */
using OpenTK.Graphics.OpenGL;

namespace OpenGLTest3
{
    public class GLVertexBuffer
    {
        public PrimitiveType PrimitiveType;

        public int TexCoordBufferId;

        public int ColorsBufferId;
        public int NormalsBufferId;
        public int PositionsBufferId;
        public int ElementsBufferId;
        public int TextureId;

        public GLColorRgbaUbyte[] Colors;
        public Vector3d[] Normals;
        public Vector3d[] Positions;
        public Vector2d[] TexCoords;
        public uint[] Elements;
    }
}
