/*
 * Defines a vertex that bundles a float colour, a normal and a position, and a four-byte RGBA
 * colour whose byte layout matches GL's unsigned-byte colour arrays.
 */
using System.Drawing;

// ReSharper disable once CheckNamespace
namespace OpenGLTest3
{
    public struct GLVertexColorNormalPosition
    {
        public GLColorRgbaFloat Color;
        public Vector3d Normal;
        public Vector3d Position;

        /// <summary>
        /// The colour is converted once here to 0..1 floats, so an opaque Color (255,128,0) is
        /// stored as about (1, 0.502, 0, 1).
        /// </summary>
        public GLVertexColorNormalPosition( float x, float y, float z, Color color, float normalX, float normalY, float normalZ )
        {
            Position.X = x;
            Position.Y = y;
            Position.Z = z;

            Normal.X = normalX;
            Normal.Y = normalY;
            Normal.Z = normalZ;

            Color = Utilities.ToRgbaFloat( color );
        }

        /// <summary>
        /// The four-float colour (16 bytes) and two Vector3d fields (12 bytes each) come to 40.
        /// </summary>
        public const byte SizeInBytes = 40;
    }

    public struct GLColorRgbaUbyte
    {
        /// <summary>
        /// Four bytes per colour; QuickGraphicsControl multiplies this by the mesh's logical vertex
        /// count to size colour and polygon-id uploads.
        /// </summary>
        public static int SizeInBytes = 4;

        public byte R;
        public byte G;
        public byte B;
        public byte A;
    }
}
