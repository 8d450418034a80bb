/*
 * Holds a single-turn snapshot of a world that can be written to and read from a file with
 * BinaryFormatter. Cells, identities, populations and journey nodes are flattened into nested
 * serializable records that point at each other by integer id rather than by reference, and
 * property names are stored so values can later be matched by name. Reading a file goes through a
 * binder that lets only primitives, strings, colors, arrays, List and Nullable of allowed types,
 * and types from this assembly be created; writing uses no binder.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Linq;
using WorldModel.Data;
using System.Collections.Generic;

namespace WorldModel.Engine.Models
{
    [Serializable]
    public class WorldData
    {
        public int CurrentTurn;
        public PopulationPropertyData[] PopulationProperties;
        public CellPropertyData[] CellProperties;
        public IdentityData[] IdentitiesData;
        public PopulationData[] PopulationsData;
        public CellData[] CellsData;
        /// <summary>
        /// Root of the journey tree; children are nested records, and parents are not stored.
        /// </summary>
        public JourneyNodeData JourneyRootData;

        [Serializable] public class PopulationPropertyData
        {
            public string Name { get; set; }
        }
        [Serializable] public class CellPropertyData
        {
            public string Name { get; set; }
        }
        [Serializable] public class JourneyNodeData
        {
            public int CellId { get; set; }
            public int PopulationId { get; set; }
            public bool DoesPopulationStillExistInMemory { get; set; }
            public List<JourneyNodeData> Children { get; set; }
        }
        [Serializable] public class IdentityData
        {
            public int Id { get; set; }
            public int CapitalCellId { get; set; }
            /// <summary>
            /// Cell ids stored as an array; on load it is passed straight into identity creation.
            /// </summary>
            public int[] journeyCellIds { get; set; }
            public int ParentId { get; set; }
            public int StartTurn { get; set; }
            public int? EndTurn { get; set; }
            public Color Color { get; set; }
        }
        [Serializable] public class PopulationData
        {
            public int Id { get; set; }
            public int IdentityId { get; set; }
            public int CellId { get; set; }
            public int StartTurn { get; set; }
            public int? EndTurn { get; set; }
            /// <summary>
            /// Position of the population within its cell on the saved turn.
            /// </summary>
            public int StackPosition { get; set; }
            public int? ParentId { get; set; }
            public float[] PropertiesData { get; set; }
        }
        [Serializable] public class CellData{
            public int Id { get; set; }
            public float[] PropertiesData { get; set; }
        }

        /// <summary>
        /// Throws if the file holds a type the binder rejects or if the root object is not a
        /// WorldData.
        /// </summary>
        public static WorldData FromFile(string filePath)
        {
            BinaryFormatter bf = new BinaryFormatter();
            bf.Binder = new WorldDataBinder();

            using (FileStream file = File.OpenRead(filePath))
            {
                return (WorldData)bf.Deserialize(file);
            }
        }
        public void ToFile(string filePath)
        {
            BinaryFormatter bf = new BinaryFormatter();

            using (FileStream file = File.Create(filePath))
            {
                bf.Serialize(file, this);
            }
        }

        // Only lets the types that make up world data be created while reading a file.
        private sealed class WorldDataBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // throwOnError is false, so an unknown type gives null and is reported below by
                // the same exception as a disallowed one.
                Type type = Type.GetType(typeName + ", " + assemblyName, false);
                if (type == null || !IsAllowed(type))
                    throw new SerializationException("Unexpected type in world data: " + typeName);
                return type;
            }

            private static bool IsAllowed(Type type)
            {
                // Arrays are judged by their element type, recursively, so float[][] passes only
                // because float does.
                if (type.IsArray) return IsAllowed(type.GetElementType());
                if (type.IsPrimitive || type == typeof(string) || type == typeof(Color)) return true;
                if (type.IsGenericType)
                {
                    Type definition = type.GetGenericTypeDefinition();
                    // Only List<> and Nullable<> generics are accepted, and only when every type
                    // argument is itself allowed; for example, List<JourneyNodeData> passes and
                    // Dictionary<int,int> fails.
                    if (definition != typeof(List<>) && definition != typeof(Nullable<>)) return false;
                    return type.GetGenericArguments().All(IsAllowed);
                }
                // Any other type passes only if it comes from the same assembly as WorldData.
                return type.Assembly == typeof(WorldData).Assembly;
            }
        }
    }
}
