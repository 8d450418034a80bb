/*
 * Plain value structs for vertex layouts and float colors. Each vertex struct carries a
 * hand-written SizeInBytes byte-stride constant that is not computed from its fields, so it must
 * be kept in step with the field types by hand.
 */
using System;

namespace OpenGLTest3
{
    #region Buffer Items

    public struct GLVertexColorPosition
    {
        public GLColorRgbaUbyte Color;
        public Vector3d Position;

        public const byte SizeInBytes = 16;
    }

    public struct GLVertexRgbColorPosition
    {
        public GLColorRgbFloat Color;
        public Vector3d Position;

        /// <summary>
        /// Counts the 12 bytes of the three float channels in GLColorRgbFloat plus the bytes of the
        /// position.
        /// </summary>
        public const byte SizeInBytes = 24;
    }


    public struct GLVertex2dColorPosition
    {
        public GLColorRgbaUbyte Color;
        public Vector2d Position;

        public const byte SizeInBytes = 12;
    }

    public struct GLVertexNormalPosition
    {
        public Vector3d Normal;
        public Vector3d Position;

        public const byte SizeInBytes = 24;
    }

    public struct GLVertexPosition3d
    {
        public Vector3d Position;

        public const byte SizeInBytes = 12;
    }

    public struct GLVertexPosition2d
    {
        public Vector2d Position;
        public const byte SizeInBytes = 8;
    }

    #endregion

    #region Fragment Helpers

    /// <summary>
    /// Three float channels, 12 bytes in all, with no alpha.
    /// </summary>
    public struct GLColorRgbFloat
    {
        public float R;
        public float G;
        public float B;
    }

    /// <summary>
    /// Four float channels, 16 bytes; none of the vertex structs above use it.
    /// </summary>
    public struct GLColorRgbaFloat
    {
        public float R;
        public float G;
        public float B;
        public float A;
    }
    #endregion

}
