/*
 * Holds one cell's setup data: id, position, outline vertices, neighbouring cells and a float
 * array of properties. ToXml writes only the id and the properties into a Cell element, leaving
 * out geometry and neighbours.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using WorldModel.Engine.Common;
using Cell = WorldModel.Engine.Models.Cell;

namespace WorldModel.Engine.Configurations
{
    public class CellConfiguration 
    {
        public int Id;
        public Point3d Position;
        public List<Point3d> Vertices;
        public List<CellConfiguration> AdjacentCells = new List<CellConfiguration>();
        public float[] Properties;

        public Cell _tempCellReference;

        public XElement ToXml() 
        {
            return new XElement("Cell",
                new XElement("Id", Id),
                new XElement("Properties", Properties)
            );
        }
    }
}
