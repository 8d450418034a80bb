/*
 * Converts System.Drawing colours into the packed, float and byte forms used for GL vertex
 * colours, and makes random opaque colours from one shared generator.
 */
using System;
using System.Drawing;

// ReSharper disable once CheckNamespace
namespace OpenGLTest3
{
    public static class Utilities
    {
        private static Random random = new Random();

        public static int ToRgba32( this Color c )
        {
            // Red goes in the low byte and alpha in the high byte, so opaque red packs to
            // 0xFF0000FF; in little-endian memory the bytes read R, G, B, A.
            return ( c.A << 24 ) | ( c.B << 16 ) | ( c.G << 8 ) | c.R;
        }

        public static GLColorRgbaFloat ToRgbaFloat( this Color color )
        {
            // Scales the 0..255 byte values to GL's 0..1 float range.
            return new GLColorRgbaFloat { R = color.R / 255f, G = color.G / 255f, B = color.B / 255f, A = color.A / 255f };
        }

        public static GLColorRgbaUbyte ToRgbaUbyte( this Color color )
        {
            return new GLColorRgbaUbyte { R = color.R, G = color.G, B = color.B, A = color.A };
        }

        public static Color GetRandomColor()
        {
            // Next's upper bound is exclusive, so each channel falls in 0 to 254, and the
            // three-argument FromArgb sets alpha to 255.
            return Color.FromArgb( random.Next( 0, 255 ), random.Next( 0, 255 ), random.Next( 0, 255 ) );
        }
    }
}
