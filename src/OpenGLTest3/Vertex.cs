/*
 * Defines a vertex with colour, normal and position, and the plain float vectors that GL attribute
 * data is stored in. Vector3d's SizeInBytes is the per-vertex size that QuickGraphicsControl uses
 * to size position and normal uploads.
 */
using System.Drawing;

namespace OpenGLTest3
{
    public struct Vertex
    {
        public Color Color;
        public Vector3d Normal;
        public Vector3d Position;

        /// <summary>
        /// The normal is the direction from normalFrom to this vertex; from (0,0,0), vertex (1,2,3)
        /// gets normal (1,2,3). GL Normalize rescales it later.
        /// </summary>
        public Vertex( float x, float y, float z, Color color = default(Color), Vector3d normalFrom = default(Vector3d) )
        {
            Position.X = x;
            Position.Y = y;
            Position.Z = z;
            Color = color;
            Normal.X = x - normalFrom.X;
            Normal.Y = y - normalFrom.Y;
            Normal.Z = z - normalFrom.Z;
        }
    }

    public struct Vector3d
    {
        /// <summary>
        /// Three 4-byte floats, so a position or normal buffer for n vertices takes n × 12 bytes;
        /// 100 vertices give 1200 bytes.
        /// </summary>
        public static int SizeInBytes = 12;
        public float X, Y, Z;

        public Vector3d( float x, float y, float z )
        {
            X = x;
            Y = y;
            Z = z;
        }
    }

    public struct Vector2d
    {
        /// <summary>
        /// Two 4-byte floats, such as a texture coordinate.
        /// </summary>
        public static int SizeInBytes = 8;
        public float X, Y;

        public Vector2d( float x, float y )
        {
            X = x;
            Y = y;
        }
    }
}
