/*
 * Holds a map as cells plus named per-cell value arrays, stored with BinaryFormatter. On reading,
 * MapDataBinder resolves each type the stream names and throws SerializationException for any
 * resolved type outside its fixed list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using EvleRex;

namespace WorldModel.Data.Models
{
    [Serializable]
    public class MapData
    {
	    public List<CellProperty> CellProperties = new List<CellProperty>();

        public List<Cell> Cells = new List<Cell>();

	    public void ToBinary(Stream outputStream)
        {
            var binaryFormatter = new BinaryFormatter();
            binaryFormatter.Serialize(outputStream, this);
        }

        public static MapData FromBinary(Stream inputStream)
        {
            var binaryFormatter = new BinaryFormatter();
            binaryFormatter.Binder = new MapDataBinder();
            // The as cast yields null when the root object is an allowed type other than MapData.
            return binaryFormatter.Deserialize(inputStream) as MapData;
        }

        private sealed class MapDataBinder : SerializationBinder
        {
            private static readonly HashSet<Type> AllowedTypes = new HashSet<Type>
            {
                typeof(MapData),
                typeof(CellProperty),
                typeof(Cell),
                typeof(Vertex3d),
                typeof(System.Drawing.Color),
                typeof(List<CellProperty>),
                typeof(List<Cell>),
                typeof(List<Vertex3d>),
                typeof(List<int>)
            };

            public override Type BindToType(string assemblyName, string typeName)
            {
                // Passing false makes GetType return null for an unknown name, so unknown and
                // unlisted types end in the same exception.
                Type type = Type.GetType(typeName + ", " + assemblyName, false);
                if (type == null || !AllowedTypes.Contains(type))
                {
                    throw new SerializationException("Unexpected type in map data: " + typeName);
                }

                return type;
            }
        }

	    [Serializable]
	    public class CellProperty
	    {
		    public string Name { get; set; }
		    /// <summary>
		    /// One value per cell, indexed by Cell.Index; DataLoader pairs the FromValue to ToValue
		    /// range with FromColor and ToColor.
		    /// </summary>
		    public float[] CellValues;
		    public float FromValue { get; set; }
		    public float ToValue { get; set; }
		    public System.Drawing.Color FromColor { get; set; }
		    public System.Drawing.Color ToColor { get; set; }
	    }

        [Serializable]
        public class Vertex3d
        {
            public float X;
            public float Y;
            public float Z;

            public Vertex3d(float x, float y, float z)
            {
                X = x;
                Y = y;
                Z = z;
            }
        }

        [Serializable]
        public class Cell
        {
            public int Id;
            /// <summary>
            /// Position in Cells and in every CellValues array, while Id and AdjacentCellIds hold
            /// source polygon Ids.
            /// </summary>
            public int Index;
            public List<Vertex3d> Vertices;
            public List<int> AdjacentCellIds;
        }
    }
}
