using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Xml.Serialization;
using EvleRex;
using WorldModel.Data;
using WorldModel.Engine.Configurations;
using WorldModel.UI.Forms;

namespace WorldModel.UI
{
	public static class Program
	{
		public const string DefaultSimulationPath = @"MapData\Sample sim 1.simx";

		/// <summary>
		/// No argument or a .simx path opens the Run window; "test" opens the test form; "import",
		/// "area" and "areadata" build map and area data from the command line.
		/// </summary>
		[STAThread]
		public static void Main(string[] args)
		{
			string command = args.Length > 0 ? args[0].ToLower() : "";
			if (command == "import")
			{
				Import(args[1]);
				return;
			}
			if (command == "area")
			{
				PrintAreaData(Parse(args[1]), Parse(args[2]), Parse(args[3]));
				return;
			}
			if (command == "areadata")
			{
				WriteGlobeAreaData(args[1]);
				return;
			}

			Application.EnableVisualStyles();
			if (command == "test")
			{
				Application.Run(new TestForm());
				return;
			}
			new RunForm().Run(new SimulationConfiguration(XDocument.Load(args.Length > 0 ? args[0] : DefaultSimulationPath)));
		}

		private static double Parse(string text) => double.Parse(text, CultureInfo.InvariantCulture);

		/// <summary>
		/// Writes the globe's map data into the user data folder, with a starter configuration
		/// beside it, and returns the configuration's path.
		/// </summary>
		public static string Import(string globeFileName)
		{
			var mapData = DataLoader.LoadMapDataFromSourceData(globeFileName);
			Directory.CreateDirectory(DataLoader.UserDataFolder);
			string mapPath = Path.Combine(DataLoader.UserDataFolder, Path.GetFileNameWithoutExtension(globeFileName) + ".mapx");
			using (var stream = File.Create(mapPath))
			{
				mapData.ToBinary(stream);
			}
			string simulationPath = Path.ChangeExtension(mapPath, ".simx");
			SimulationConfiguration.CreateSimulationConfigurationFromMapData(mapPath, mapData).ToXml().Save(simulationPath);
			Console.WriteLine(mapPath);
			Console.WriteLine(simulationPath);
			return simulationPath;
		}

		private static void PrintAreaData(double lat, double lng, double radius)
		{
			var area = new GlobalDataWrapper().GetDataValuesFromLatLngRadius(new LatLng(lat, lng), radius);
			Console.WriteLine("Elevation: " + area.ElevationData.AverageDataValue + GlobalConstants.ElevationUnits + area.ElevationData.GetTopologyDataTypeSummaryString());
			Console.WriteLine("Temperature: " + area.TemperatureData.AverageDataValue + GlobalConstants.TemperatureUnits + area.TemperatureData.GetClimateDataTypeSummaryString());
			Console.WriteLine("Sunshine: " + area.SunshineFractionData.AverageDataValue + GlobalConstants.SunshineFractionUnits + area.SunshineFractionData.GetClimateDataTypeSummaryString());
			Console.WriteLine("Biomass: " + area.BiomassData.AverageDataValue + GlobalConstants.BiomassUnits + area.BiomassData.GetClimateDataTypeSummaryString());
			Console.WriteLine("Rainfall: " + area.RainfallData.AverageDataValue + GlobalConstants.RainfallUnits + area.RainfallData.GetClimateDataTypeSummaryString());
		}

		/// <summary>
		/// Queues every polygon's elevation samples, reads each tile file once, then summarises each
		/// polygon and writes the globe to the XML output folder under the input's file name.
		/// </summary>
		private static void WriteGlobeAreaData(string globeFileName)
		{
			var wrapper = new GlobalDataWrapper();
			var globe = DataLoader.GetTheGlobe(globeFileName);
			for (int i = 0; i < globe.Polygons.Count; i++)
			{
				wrapper.TopologyData.polygonElevationPointsList.Add(new List<int>());
				wrapper.TopologyData.StoreTopologyPointsToCheck(i, new LatLng(globe.Polygons[i].Lat, globe.Polygons[i].Lng), globe.Polygons[i].Radius);
			}
			foreach (var file in wrapper.TopologyData.SortedFileList.Values)
			{
				wrapper.TopologyData.ProcessTopologyPoints(file);
			}
			for (int i = 0; i < globe.Polygons.Count; i++)
			{
				globe.Polygons[i].AreaData = wrapper.SummariseDataValuesFromLatLngRadius(i, new LatLng(globe.Polygons[i].Lat, globe.Polygons[i].Lng), globe.Polygons[i].Radius);
			}
			Directory.CreateDirectory(GlobalConstants.XMLOutputDirectory);
			string outputPath = Path.Combine(GlobalConstants.XMLOutputDirectory, Path.GetFileName(globeFileName));
			using (var stream = File.Create(outputPath))
			{
				new XmlSerializer(typeof(RichPolyhedronFlat)).Serialize(stream, globe);
			}
			Console.WriteLine(outputPath);
		}
	}
}
