/*
 * Builds MapData either from a binary file or from an XML RichPolyhedronFlat globe. The conversion
 * turns each polygon into a Cell and fills seven named per-cell value arrays from the polygon's
 * summaries. A second pass, run once every cell exists, then links neighbours by Id. The class
 * also derives the data and resource folder paths from the names in GlobalVariables.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using EvleRex;
using WorldModel.Data.Models;

namespace WorldModel.Data
{
	public static class DataLoader
    {
	    /// <summary>
	    /// Only levels 5 to 8 have a file, and any other level throws before a stream opens. The
	    /// path is relative, so it resolves against the working directory.
	    /// </summary>
	    public static RichPolyhedronFlat GetTheGlobe(int detailLevel)
	    {
		    XmlSerializer XML = new XmlSerializer(typeof(RichPolyhedronFlat));
		    FileStream FS;

		    if (detailLevel == 5)
		    {
			    FS = new FileStream($@"MapData\Globe5.xml", FileMode.Open);
		    }
		    else if (detailLevel == 6)
		    {
			    FS = new FileStream($@"MapData\Globe6.xml", FileMode.Open);
			}
		    else if (detailLevel == 7)
		    {
			    FS = new FileStream($@"MapData\Globe7.xml", FileMode.Open);

			}
		    else if (detailLevel == 8)
		    {
			    FS = new FileStream($@"MapData\Globe8.xml", FileMode.Open);
			}
		    else
		    {
			    throw new Exception($"Unsupported detail level for the globe: {detailLevel}");
		    }

		    using (FS)
		    {
			    return (RichPolyhedronFlat) XML.Deserialize(FS);
		    }
	    }

	    public static RichPolyhedronFlat GetTheGlobe(string fileName)
	    {
		    XmlSerializer XML = new XmlSerializer(typeof(RichPolyhedronFlat));
		    using (FileStream FS = new FileStream(fileName, FileMode.Open))
		    {
			    return (RichPolyhedronFlat)XML.Deserialize(FS);
		    }
		}

	    /// <summary>
	    /// Reads data written by MapData.ToBinary, through the type-checking binder in FromBinary.
	    /// </summary>
	    public static MapData LoadMapDataFromFile(string mapDataFilePath)
	    {
		    using (FileStream inputFileStream = File.OpenRead(mapDataFilePath))
		    {
			    return MapData.FromBinary(inputFileStream);
			}
		}

	    public static MapData LoadMapDataFromSourceData(string sourceDataFileName)
	    {
		    var mapData = new MapData();
		    var sourceData = GetTheGlobe(sourceDataFileName);

		    // The loop below writes by position 0 to 6 in this Add order: terrain, elevation,
		    // rainfall, temperature, biomass, sunshine, latitude. Reordering these calls puts
		    // values under the wrong name. Terrain uses 0 to 1 because each value is 0 or 1.
		    mapData.CellProperties.Add(new MapData.CellProperty
		    {
			    Name = "terrain",
			    FromValue = 0,
			    ToValue = 1,
			    FromColor = Color.DarkBlue,
			    ToColor = Color.GreenYellow,
			    CellValues = new float[sourceData.Polygons.Count]
            });

		    // The data ranges are the min and max of the polygon averages; Min and Max throw if
		    // Polygons is empty.
		    mapData.CellProperties.Add(new MapData.CellProperty
		    {
			    Name = "elevation",
			    FromValue = sourceData.Polygons.Min(x => (float) x.AreaData.ElevationData.AverageDataValue),
			    ToValue = sourceData.Polygons.Max(x => (float) x.AreaData.ElevationData.AverageDataValue),
			    FromColor = Color.DarkGray,
			    ToColor = Color.AntiqueWhite,
			    CellValues = new float[sourceData.Polygons.Count]
            });
		    mapData.CellProperties.Add(new MapData.CellProperty
		    {
			    Name = "rainfall",
			    FromValue = sourceData.Polygons.Min(x => (float) x.AreaData.RainfallData.AverageDataValue),
			    ToValue = sourceData.Polygons.Max(x => (float) x.AreaData.RainfallData.AverageDataValue),
			    FromColor = Color.Red,
			    ToColor = Color.LightBlue,
			    CellValues = new float[sourceData.Polygons.Count]
            });
		    mapData.CellProperties.Add(new MapData.CellProperty
		    {
			    Name = "temperature",
				FromValue = sourceData.Polygons.Min(x => (float) x.AreaData.TemperatureData.AverageDataValue),
			    ToValue = sourceData.Polygons.Max(x => (float) x.AreaData.TemperatureData.AverageDataValue),
			    FromColor = Color.LightBlue,
			    ToColor = Color.Red,
			    CellValues = new float[sourceData.Polygons.Count]
		    });

		    mapData.CellProperties.Add(new MapData.CellProperty
		    {
			    Name = "biomass",
			    FromValue = sourceData.Polygons.Min(x => (float) x.AreaData.BiomassData.AverageDataValue),
			    ToValue = sourceData.Polygons.Max(x => (float) x.AreaData.BiomassData.AverageDataValue),
			    FromColor = Color.Brown,
			    ToColor = Color.ForestGreen,
			    CellValues = new float[sourceData.Polygons.Count]
		    });

		    mapData.CellProperties.Add(new MapData.CellProperty
		    {
			    Name = "sunshine",
			    FromValue =
				    sourceData.Polygons.Min(x => (float) x.AreaData.SunshineFractionData.AverageDataValue),
			    ToValue =
					sourceData.Polygons.Max(x => (float) x.AreaData.SunshineFractionData.AverageDataValue),
			    FromColor = Color.DarkGray,
			    ToColor = Color.Yellow,
				CellValues = new float[sourceData.Polygons.Count]
			});

		    mapData.CellProperties.Add(new MapData.CellProperty
		    {
			    Name = "latitude",
			    FromValue = -90,
			    ToValue = 90,
			    FromColor = Color.DarkBlue,
			    ToColor = Color.GreenYellow,
			    CellValues = new float[sourceData.Polygons.Count]
		    });

			for (int index = 0; index < sourceData.Polygons.Count; index++)
		    {
			    var source = sourceData.Polygons[index];

			    // Index equals the loop index because one cell is added per pass, so it also picks
			    // this cell's slot in each CellValues array. Each vertex index looks up the
			    // globe's shared vertex list, and the position is narrowed to float.
			    var cell = new MapData.Cell
			    {
				    Id = source.Id,
				    Index = mapData.Cells.Count,
				    Vertices = source.Vertices.Select(vertexIndex => new MapData.Vertex3d((float) sourceData.Vertices[vertexIndex].Position.x, (float) sourceData.Vertices[vertexIndex].Position.y, (float) sourceData.Vertices[vertexIndex].Position.z)).ToList(),
				    AdjacentCellIds = new List<int>()
			    };

			    mapData.CellProperties[0].CellValues[index] = source.AreaData.ElevationData.LandHex ? 1 : 0;

			    mapData.CellProperties[1].CellValues[index] = (float) source.AreaData.ElevationData.AverageDataValue;

			    mapData.CellProperties[2].CellValues[index] = (float) source.AreaData.RainfallData.AverageDataValue;

			    mapData.CellProperties[3].CellValues[index] = (float) source.AreaData.TemperatureData.AverageDataValue;

			    mapData.CellProperties[4].CellValues[index] = (float) source.AreaData.BiomassData.AverageDataValue;

			    mapData.CellProperties[5].CellValues[index] = (float) source.AreaData.SunshineFractionData.AverageDataValue;

			    mapData.CellProperties[6].CellValues[index] = source.Lat;

				mapData.Cells.Add(cell);
		    }

		    // This pass runs after all cells exist so each Id can be found. ToDictionary throws if
		    // two polygons share an Id, and AdjacentCellIds stores Ids, not Index values.
		    var cellDictionary = mapData.Cells.ToDictionary(x => x.Id);
		    foreach (var polygon in sourceData.Polygons)
		    {
			    foreach (var neighbourId in polygon.NeighbourPolygons)
			    {
				    cellDictionary[polygon.Id].AdjacentCellIds.Add(neighbourId);
			    }
		    }

		    return mapData;
		}

        public static string UserDataFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
           GlobalVariables.ManufacturerName, GlobalVariables.ProductName, GlobalVariables.DataFolderName);

        public static string CommonDataFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            GlobalVariables.ManufacturerName, GlobalVariables.ProductName, GlobalVariables.DataFolderName);

        public static string ProgramResourcesFolder
        {
	        get
	        {
		        // In a bin\Debug or bin\Release folder, it climbs three levels from the assembly's
		        // folder, so X\App\bin\Debug resolves to X plus SupportingDocsFolderName.
		        // Otherwise the folder sits next to the assembly. The match is case-sensitive.
		        string s = Assembly.GetExecutingAssembly().Location;
		        if (s.IndexOf("\\bin\\Debug") > -1 || s.IndexOf("\\bin\\Release") > -1)
		        {
			        return Path.Combine(
				        Directory.GetParent(Directory.GetParent(Directory.GetParent(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)).FullName).FullName).FullName,
				        GlobalVariables.SupportingDocsFolderName);
		        }
		        else
			        return Path.Combine(
				        Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
				        GlobalVariables.SupportingDocsFolderName);
	        }
        }
	}
}
