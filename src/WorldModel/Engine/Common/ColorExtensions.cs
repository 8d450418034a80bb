/*
 * Makes a random opaque color, with red, green and blue each drawn from 0 to 255.
 */
using System;
using System.Drawing;

namespace WorldModel.Engine.Common
{
    public static class ColorExtensions
    {
        private static Random _random = new Random();
        public static Color GetRandomColor()
        {
            return Color.FromArgb(_random.Next(256), _random.Next(256), _random.Next(256));
        }
    }
}
