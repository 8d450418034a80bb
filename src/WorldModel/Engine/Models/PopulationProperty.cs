/*
 * Describes one population property: its value range, default value, colour range, update and
 * merge functions over float[][] input, compute order and Index.
 */
using System;
using System.Drawing;

namespace WorldModel.Engine.Models
{
    public class PopulationProperty
    {
        public string Name;

        public float FromValue;

        public float ToValue;

        public float DefaultValue;

        public Color FromColor;

        public Color ToColor;

        public Func<float[][], float> UpdateFunc;

        public Func<float[][], float> MergeFunc;

        public int ComputeOrder;

        public int Index;
    }
}
