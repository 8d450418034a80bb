/*
 * Tests Program.Main's area commands and the climate-grid and elevation-tile readers against files
 * written afresh into a temp folder for each test instance. The constructor points the static
 * GlobalConstants data paths at that folder, so every reader and command built in a test reads the
 * synthetic grids and the single tile. RunProgram captures what a command prints so its lines can
 * be compared.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using EvleRex;
using WorldModel.Data;
using WorldModel.UI;
using Xunit;

namespace WorldModel.Tests
{
	/// <summary>
	/// Area data from small climate grids and one elevation tile written to a temp folder: every
	/// grid cell holds the same raw value but one missing biomass cell, and the tile n10w021, west of -20, is
	/// 700 m high everywhere.
	/// </summary>
	public class DataTests
	{
		/// <summary>
		/// A new Guid for each instance keeps each test's files apart.
		/// </summary>
		private readonly string _folder = Path.Combine(Path.GetTempPath(), "areadata-" + Guid.NewGuid());

		public DataTests()
		{
			Directory.CreateDirectory(Path.Combine(_folder, "hgt"));
			// These are static settings, set here so the readers and commands built later in each
			// test pick up the files below.
			GlobalConstants.TopologyFilesUrl = Path.Combine(_folder, "hgt");
			// The area test expects these raw values back as 15 C, 40%, 600 grams and 1000 mm.
			GlobalConstants.TemperatureDataUrl = WriteGrid("temperature.txt", 150);
			GlobalConstants.SunshineFractionDataUrl = WriteGrid("sunshine.txt", 40);
			// The one cell written as 254 reads back as invalid with value 0; the area test counts
			// it as the single invalid biomass point of five.
			GlobalConstants.BiomassDataUrl = WriteGrid("biomass.txt", 30, missingRow: 158, missingCol: 319);
			GlobalConstants.RainfallDataUrl = WriteGrid("rainfall.txt", 20);
			GlobalConstants.XMLOutputDirectory = Path.Combine(_folder, "out");
			// The tile is 1201 by 1201 samples, two bytes each.
			var tile = new byte[1201 * 1201 * 2];
			for (int i = 0; i < tile.Length; i += 2)
			{
				// Each sample is big-endian: 700 is written as the bytes 2 and 188, and 2 × 256 +
				// 188 = 700.
				tile[i] = 700 >> 8;
				tile[i + 1] = 700 & 255;
			}
			File.WriteAllBytes(Path.Combine(_folder, "hgt", "n10w021.hgt"), tile);
		}

		/// <summary>
		/// 170 of the 361 rows, enough to reach latitude 5.
		/// </summary>
		private string WriteGrid(string name, int raw, int missingRow = -1, int missingCol = -1)
		{
			string path = Path.Combine(_folder, name);
			// Each line is one grid row of 721 space-separated values.
			File.WriteAllLines(path, Enumerable.Range(0, 170).Select(row =>
				string.Join(" ", Enumerable.Range(0, 721).Select(col => row == missingRow && col == missingCol ? 254 : raw))));
			return path;
		}

		private static string RunProgram(params string[] args)
		{
			var output = new StringWriter();
			var console = Console.Out;
			// Program writes its results to Console.Out, so that is swapped for a StringWriter;
			// the finally block restores the real writer even when Main throws.
			Console.SetOut(output);
			try
			{
				Program.Main(args);
			}
			finally
			{
				Console.SetOut(console);
			}
			return output.ToString();
		}

		[Fact]
		public void AreaCommandPrintsEachKindWithItsUnitsAndCounts()
		{
			// The 483 valid and 29 invalid elevation samples add up to 512, the same count the
			// water case reports as invalid.
			var lines = RunProgram("area", "10.5", "-20.5", "60").Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

			// Within 60 km of a grid point lie it and its four edge neighbours, half a degree away; the
			// elevation samples past latitude 11 fall outside the one tile and count as invalid.
			Assert.Equal(new[]
			{
				"Elevation: 700m (483 valid points, 29 invalid points. Max: 700 Min: 700 StdDev: 0)",
				"Temperature: 15C (5 valid points, 0 invalid points)",
				"Sunshine: 40% (5 valid points, 0 invalid points)",
				"Biomass: 600 grams of dry matter / m2 / year (4 valid points, 1 invalid points)",
				"Rainfall: 1000 mm annually (5 valid points, 0 invalid points)",
			}, lines);
		}

		[Fact]
		public void AreaCommandGivesNoClimateForWater()
		{
			var lines = RunProgram("area", "-40", "100", "60").Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

			// No tile covers this point, so all 512 elevation samples are invalid; with no land,
			// the climate grids report no points at all.
			Assert.StartsWith("Elevation: 0m (0 valid points, 512 invalid points.", lines[0]);
			Assert.Equal("Temperature: 0C (0 valid points, 0 invalid points)", lines[1]);
		}

		[Fact]
		public void AreaDataCommandSummarisesEveryPolygonAndItsGlobeImports()
		{
			var globe = new RichPolyhedronFlat
			{
				Vertices = Enumerable.Range(0, 3).Select(i => new RichVertexFlat { Id = i, Position = new RichVector3Flat(i, 1.0, 2.0) }).ToList(),
				Polygons = new List<RichPolygonFlat>
				{
					new RichPolygonFlat(1, new List<int> { 0, 1, 2 }, new List<int> { 2 }, -1, 0) { Lat = 10.5f, Lng = -20.5f, Radius = 20 },
					new RichPolygonFlat(2, new List<int> { 2, 1, 0 }, new List<int> { 1 }, -1, 0) { Lat = -40, Lng = 100, Radius = 20 },
				}
			};
			string globePath = Path.Combine(_folder, "globe.xml");
			using (var stream = File.Create(globePath))
			{
				new XmlSerializer(typeof(RichPolyhedronFlat)).Serialize(stream, globe);
			}

			// The command prints only the output path, which is in the out folder under the
			// input's file name.
			string outputPath = RunProgram("areadata", globePath).Trim();

			Assert.Equal(Path.Combine(_folder, "out", "globe.xml"), outputPath);
			var areas = DataLoader.GetTheGlobe(outputPath).Polygons.Select(x => x.AreaData).ToList();
			// With radius 20, all 512 elevation samples are valid and average the tile's 700 m,
			// unlike the 483 of the radius-60 area command.
			Assert.True(areas[0].ElevationData.LandHex);
			Assert.Equal(512, areas[0].ElevationData.ValidDataCount);
			Assert.Equal(700, areas[0].ElevationData.AverageDataValue);
			Assert.Equal(15, areas[0].TemperatureData.AverageDataValue);
			// The second polygon lies off every tile, so it is water and gets no temperature
			// points.
			Assert.False(areas[1].ElevationData.LandHex);
			Assert.Equal(0, areas[1].TemperatureData.ValidDataCount);
			var mapData = DataLoader.LoadMapDataFromSourceData(outputPath);
			// Map data built from the summarised globe gives terrain 1 and temperature 15 for the
			// land cell, and 0 and 0 for the water cell.
			Assert.Equal(new[] { 1f, 0f }, mapData.CellProperties.Single(x => x.Name == "terrain").CellValues);
			Assert.Equal(new[] { 15f, 0f }, mapData.CellProperties.Single(x => x.Name == "temperature").CellValues);
		}

		[Fact]
		public void GlobeDetailLevelsFiveToEightAreTheShippedFiles()
		{
			Assert.Equal(92, DataLoader.GetTheGlobe(5).Polygons.Count);
			// Levels outside 5 to 8 throw with this message; level 6 passes that check but has no
			// file here.
			Assert.Contains("Unsupported detail level", Assert.Throws<Exception>(() => DataLoader.GetTheGlobe(4)).Message);
			Assert.Contains("Unsupported detail level", Assert.Throws<Exception>(() => DataLoader.GetTheGlobe(9)).Message);
			Assert.Throws<FileNotFoundException>(() => DataLoader.GetTheGlobe(6));
			// Each load closes its file, so the next one can open it again.
			Assert.Equal(92, DataLoader.GetTheGlobe(5).Polygons.Count);
		}

		[Fact]
		public void GridCoordinatesWrapAndRingsSurroundTheirCentre()
		{
			// The grid is 361 rows by 721 columns and indices wrap: one before the first is the
			// last, and one past the last is the first.
			Assert.Equal((360, 720), Coords(new IdaCoords(-1, -1)));
			Assert.Equal((0, 0), Coords(new IdaCoords(361, 721)));

			var grid = new AsciiData(GlobalConstants.TemperatureDataUrl, GlobalConstants.TemperatureIdaMultiplier, GlobalConstants.TemperatureIdaOffset);
			var centre = grid.getRowColFromLatLng(new LatLng(10.3, -0.2));
			Assert.Equal((159, 359), Coords(centre));
			// Ring r is the square border r steps out: 1 point at r = 0, 8 at r = 1 and 16 at r =
			// 2.
			Assert.Single(grid.GetCoordsListToCheck(centre, 0));
			Assert.Equal(8, grid.GetCoordsListToCheck(centre, 1).Select(Coords).Distinct().Count());
			Assert.Equal(16, grid.GetCoordsListToCheck(centre, 2).Select(Coords).Distinct().Count());
			// Ring 1 around the corner (0, 0) wraps round to the opposite corner.
			Assert.Contains((360, 720), grid.GetCoordsListToCheck(new IdaCoords(0, 0), 1).Select(Coords));
		}

		private static (int, int) Coords(IdaCoords coords) => (coords.Row, coords.Col);

		[Fact]
		public void GridValuesAreScaledAndMissingOnesAreInvalid()
		{
			var temperature = new AsciiData(GlobalConstants.TemperatureDataUrl, GlobalConstants.TemperatureIdaMultiplier, GlobalConstants.TemperatureIdaOffset);
			var biomass = new AsciiData(GlobalConstants.BiomassDataUrl, GlobalConstants.BiomassIdaMultiplier, GlobalConstants.ZeroIdaOffset);

			// Raw 150 at row 158, col 319 scales to 15; the same spot in the biomass grid holds
			// 254 and reads as missing.
			Assert.Equal(15, temperature.GetDataValueFromIdaPoint(new IdaCoords(158, 319)).DataValue);
			var missing = biomass.GetDataValueFromIdaPoint(new IdaCoords(158, 319));
			Assert.False(missing.ValidData);
			Assert.Equal(0, missing.DataValue);
		}

		[Fact]
		public void ElevationTilesAreFoundByNameAndReadAtTheSamplesByte()
		{
			var topology = new TopologyData(GlobalConstants.TopologyFilesUrl);

			// A tile is named by its south-west corner.
			Assert.Equal("n10w021.hgt", topology.GetTopologyFileName(new LatLng(10.5, -20.5)));
			Assert.Equal("s01e000.hgt", topology.GetTopologyFileName(new LatLng(-0.5, 0.5)));
			Assert.Equal("n00w001.hgt", topology.GetTopologyFileName(new LatLng(0.5, -0.5)));
			// Longitude 190.5 wraps to -169.5, whose tile has its west edge at 170 W.
			Assert.Equal("n05w170.hgt", topology.GetTopologyFileName(new LatLng(5.2, 190.5)));
			// A quarter from the tile's north edge and three quarters from its west edge.
			var sample = topology.GetTopologyFileData(new LatLng(10.75, -20.25));
			Assert.Equal(0, sample.FileListIndex);
			// At two bytes a sample, this is row 299 of 1201-sample rows plus column 899.
			Assert.Equal(1201 * 2 * 299 + 2 * 899, sample.ByteIndex);
			// Latitude 11.5 would need tile n11w021, which is not in the folder, so no file index
			// is given.
			Assert.Equal(-1, topology.GetTopologyFileData(new LatLng(11.5, -20.5)).FileListIndex);
		}

		[Fact]
		public void AreaIsLandWhenMoreThanHalfItsElevationsAreKnown()
		{
			var topology = new TopologyData(GlobalConstants.TopologyFilesUrl);

			// Zero counts as an unknown elevation: two known out of four is not more than half, so
			// the area is water.
			Assert.False(topology.GetTopologyDataTypeSummaryFromPointsFound(new List<int> { 0, 0, 5, 7 }).LandHex);
			var land = topology.GetTopologyDataTypeSummaryFromPointsFound(new List<int> { 0, 5, 7 });
			Assert.True(land.LandHex);
			// Two known out of three makes land; only the known ones are averaged, (5 + 7) / 2 =
			// 6, and the zero is the one invalid point.
			Assert.Equal(6, land.AverageDataValue);
			Assert.Equal(1, land.InvalidDataCount);
			// An empty list is water.
			Assert.False(topology.GetTopologyDataTypeSummaryFromPointsFound(new List<int>()).LandHex);
		}
	}
}
