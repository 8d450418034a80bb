/*
 * Splits a 32-bit value into four colour bytes and joins them back, which turns a pixel read back
 * from GL into a polygon id.
 */
using System;

namespace WorldModel.Graphics
{
    public struct Byte4
    {
        public byte R;
        public byte G;
        public byte B;
        public byte A;

        /// <summary>
        /// BitConverter follows the machine byte order; on little-endian hardware 0x00030201 gives
        /// R=1, G=2, B=3, A=0.
        /// </summary>
        public Byte4( uint i )
        : this( BitConverter.GetBytes( i ) )
        {
            
        }

        /// <summary>
        /// input needs at least four bytes; a shorter array throws IndexOutOfRangeException.
        /// </summary>
        public Byte4( byte[] input )
        {
            R = input[ 0 ];
            G = input[ 1 ];
            B = input[ 2 ];
            A = input[ 3 ];
        }

        public uint ToUInt32()
        {
            return BitConverter.ToUInt32( new[] { R, G, B, A }, 0 );
        }

        public override string ToString()
        {
            return $"{R}, {G}, {B}, {A}";
        }
    }
}
