/*
 * Holds a simulation's settings and turns map data into a graph of cell configurations. The
 * XDocument constructor reads the parameters, general formulas and property lists, then calls
 * LoadMapData. That call must come last because it reads MapDataFileName and CellProperties.
 * LoadMapData builds one CellConfiguration per map cell, fills property values by name ignoring
 * case, then links neighbours by id. ToXml saves the settings but not the graph, which LoadMapData
 * rebuilds from map data.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using WorldModel.Data;
using WorldModel.Data.Models;

namespace WorldModel.Engine.Configurations
{
    public class SimulationConfiguration
    {
        /// <summary>
        /// Kept by the parameterless constructor and the map-data factory, and overwritten by the
        /// XML constructor.
        /// </summary>
        public int TurnsToRemember = 10;

        public string SplitFormula;
        /// <summary>
        /// No ErrorMessage field is read or written by the XML methods here.
        /// </summary>
        public string SplitFormulaErrorMessage;

        public string JoinFormula;
        public string JoinFormulaErrorMessage;

        public string MigratePotentialFormula;
        public string MigratePotentialFormulaErrorMessage;

        public string MigratePercentageFormula;
        public string MigratePercentageFormulaErrorMessage;

        public string DefaultMergeFormula;

        public List<CellPropertyConfiguration> CellProperties = new List<CellPropertyConfiguration>();
        public List<PopulationPropertyConfiguration> PopulationProperties = new List<PopulationPropertyConfiguration>();

        public string MapDataFileName;

        public List<CellConfiguration> CellGraph = new List<CellConfiguration>();

        public SimulationConfiguration() { }
        /// <summary>
        /// Every path read here is required: a missing element makes .Value throw
        /// NullReferenceException, and a non-numeric TurnsToRemember throws FormatException.
        /// </summary>
        public SimulationConfiguration(XDocument xml)
        {
            TurnsToRemember = Convert.ToInt32(xml.XPathSelectElement("/Simulation/Parameters/TurnsToRemember").Value);

            MapDataFileName = xml.XPathSelectElement("/Simulation/Map/DataFileName").Value;

            SplitFormula = xml.XPathSelectElement("/Simulation/GeneralFormulas/SplitFormula").Value;
            JoinFormula = xml.XPathSelectElement("/Simulation/GeneralFormulas/JoinFormula").Value;
            MigratePotentialFormula = xml.XPathSelectElement("/Simulation/GeneralFormulas/MigratePotentialFormula").Value;
            MigratePercentageFormula = xml.XPathSelectElement("/Simulation/GeneralFormulas/MigratePercentageFormula").Value;
            DefaultMergeFormula = xml.XPathSelectElement("/Simulation/GeneralFormulas/DefaultMergeFormula").Value;

            CellProperties = xml.XPathSelectElements("/Simulation/CellProperties/CellProperty")
                .Select(x => new CellPropertyConfiguration(x)).ToList();

            PopulationProperties = xml.XPathSelectElements("/Simulation/PopulationProperties/PopulationProperty")
                .Select(x => new PopulationPropertyConfiguration(x)).ToList();

            LoadMapData();
        }

        /// <summary>
        /// Passing mapData skips the file read; otherwise MapDataFileName must already be set,
        /// because it is combined with DataLoader.UserDataFolder.
        /// </summary>
        public void LoadMapData(MapData mapData = null)
        {
            // Clear any existing (from a previous execution).
            CellGraph = new List<CellConfiguration>();

            // Load the map data either as specified, or from the default file.
            mapData = mapData ?? DataLoader.LoadMapDataFromFile(Path.Combine(DataLoader.UserDataFolder, MapDataFileName));

            // Hold the index of the cell property.
            int[] cellPropertyIndexes = CellProperties.Select(x => mapData.CellProperties.IndexOfMatch(xx => xx.Name.ToLower() == x.Name.ToLower())).ToArray();

            // Transform the data into configs (one to one basis).
            int counter = 0;
            // counter is this cell's position in mapData.Cells and indexes each CellValues array,
            // so those arrays must follow the same cell order.
            foreach (var cell in mapData.Cells)
            {
                CellConfiguration cellConfig = new CellConfiguration()
                {
                    Properties = new float[CellProperties.Count],
                };

                cellConfig.Id = cell.Id;
                // Vertices are copied into new points, and the position below is their mean: a
                // square (0,0,0),(2,0,0),(2,2,0),(0,2,0) gives (1,1,0), and an empty vertex list
                // makes Average throw InvalidOperationException.
                cellConfig.Vertices = cell.Vertices.Select(x => new Common.Point3d(x.X, x.Y, x.Z)).ToList();
                // With CellProperties [terrain, shore] and map properties [Terrain, Elevation] the
                // indexes are [0, -1], so slot 0 takes Terrain's value and shore stays 0 in every
                // cell.
                for (int i = 0; i < cellPropertyIndexes.Length; i++)
                    if (cellPropertyIndexes[i] > -1)
                        cellConfig.Properties[i] = mapData.CellProperties[cellPropertyIndexes[i]].CellValues[counter];

                // Compute position from vertices.
                cellConfig.Position = new Common.Point3d(cellConfig.Vertices.Average(x => x.X), cellConfig.Vertices.Average(x => x.Y), cellConfig.Vertices.Average(x => x.Z));

                CellGraph.Add(cellConfig);
                counter++;
            }

            // Create the adjacent links using indexes.
            var mapDataCellIndex = mapData.Cells.ToDictionary(x => x.Id);
            // Both dictionaries throw ArgumentException on duplicate ids. Links are made in this
            // second pass so that a neighbour listed later in the map already exists.
            var cellConfigIndex = CellGraph.ToDictionary(x => x.Id);

            foreach (var cellConfig in CellGraph)
            {
                var adjacentCellIds = mapDataCellIndex[cellConfig.Id].AdjacentCellIds;
                foreach (var adjacentCellId in adjacentCellIds)
                {
                    // An adjacent id that is not a map cell throws KeyNotFoundException. Links
                    // follow each cell's own list, so they are mutual only when the map lists both
                    // directions.
                    CellConfiguration adjacentCellConfig = cellConfigIndex[adjacentCellId];
                    cellConfig.AdjacentCells.Add(adjacentCellConfig);
                }
            }
        }

        /// <summary>
        /// Writes the same paths the XDocument constructor reads; CellGraph is not saved.
        /// </summary>
        public XDocument ToXml()
        {
            return new XDocument(
                new XElement("Simulation",
                    new XElement("Parameters",
                        new XElement("TurnsToRemember", TurnsToRemember)
                    ),
                    new XElement("Map",
                        new XElement("DataFileName", MapDataFileName)
                    ),
                    new XElement("GeneralFormulas",
                        new XElement("SplitFormula", SplitFormula),
                        new XElement("JoinFormula", JoinFormula),
                        new XElement("MigratePotentialFormula", MigratePotentialFormula),
                        new XElement("MigratePercentageFormula", MigratePercentageFormula),
                        new XElement("DefaultMergeFormula", DefaultMergeFormula)
                    ),
                    new XElement("CellProperties",
                        CellProperties.Select(x => x.ToXml())
                    ),
                    new XElement("PopulationProperties",
                        PopulationProperties.Select(x => x.ToXml())
                    )
                )
            );
        }

        /// <summary>
        /// Only the file name is kept, so LoadMapData later looks for the map in the user data
        /// folder. The result has an empty CellGraph and null formulas until they are loaded or
        /// set.
        /// </summary>
        public static SimulationConfiguration CreateSimulationConfigurationFromMapData(string mapDataFilePath, MapData mapData)
        {
            SimulationConfiguration config = new SimulationConfiguration();
            config.MapDataFileName = Path.GetFileName(mapDataFilePath);

            foreach (var mapProp in mapData.CellProperties)
            {
                var cfgProp = new CellPropertyConfiguration()
                {
                    Name = mapProp.Name,
                    FromColor = mapProp.FromColor,
                    ToColor = mapProp.ToColor,
                    FromValue = mapProp.FromValue,
                    ToValue = mapProp.ToValue,
                };
                config.CellProperties.Add(cfgProp);

                // Notes come from a fixed table of lowercase names, and any other property gets an
                // empty note.
                cfgProp.Notes =
                    mapProp.Name.ToLower() == "terrain" ? "0=water, 1=land" :
                    mapProp.Name.ToLower() == "elevation" ? "meters" :
                    mapProp.Name.ToLower() == "rainfall" ? "mm/year" :
                    mapProp.Name.ToLower() == "biomass" ? "dry matter gm/m^2/y" :
                    mapProp.Name.ToLower() == "sunshine" ? "percentage %" :
                    mapProp.Name.ToLower() == "temperature" ? "deg. in celsius" :
                    mapProp.Name.ToLower() == "latitude" ? "latitude (degrees)" :
                    "";
            }

            // shore is added whether or not the map has it; LoadMapData fills it only from a map
            // property of that name, and otherwise every cell gets 0.
            config.CellProperties.Add(
                new CellPropertyConfiguration() { Name = "shore", FromColor = Color.DarkGoldenrod, ToColor = Color.Yellow, FromValue = 0, ToValue = 6, Notes = "# of adjacent water hexes"});

            // These defaults get ranges, colors and notes only, and their formulas stay null.
            config.PopulationProperties.AddRange(
                new List<PopulationPropertyConfiguration>() {
                    new PopulationPropertyConfiguration() { Name = "size", FromColor = Color.Gray, ToColor = Color.White, FromValue = 0, ToValue = 100000, Notes = "count of people" },
                    new PopulationPropertyConfiguration() { Name = "dominance", FromColor = Color.LightGray, ToColor = Color.Red, FromValue = 0, ToValue = 100 },
                    new PopulationPropertyConfiguration() { Name = "capdistance", FromColor = Color.White, ToColor = Color.DarkGray, FromValue = 0, ToValue = 20, Notes = "# of cells away from capital cell" },
                    new PopulationPropertyConfiguration() { Name = "seamigrate", FromColor = Color.LightGray, ToColor = Color.Red, FromValue = 0, ToValue = 10, Notes = "# of cells can journey over sea" },
                    new PopulationPropertyConfiguration() { Name = "identityage", FromColor = Color.Yellow, ToColor = Color.DarkGray, FromValue = 0, ToValue = 500, Notes = "# of turns since changed identity" },
                }
            );

            return config;
        }
    }
}
