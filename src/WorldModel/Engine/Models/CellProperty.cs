/*
 * Describes one cell property: its name, how many turns pass between updates, a value range, a
 * color range, and functions giving its initial and updated values.
 */
using System;
using System.Drawing;

namespace WorldModel.Engine.Models
{
	public class CellProperty
	{
		public string Name;
		public int UpdateTurnsInterval;
		public float FromValue;
		public float ToValue;
		public Color FromColor;
		public Color ToColor;
		public Func<float[][], float> InitialFunc;
		public Func<float[][], float> UpdateFunc;
	}
}
