/*
 * Holds process-wide settings: data file locations read from appSettings with hard-coded fallbacks
 * when a key is absent, the scale and offset that turn each climate grid's raw integers into
 * readings, unit labels, and grid dimensions. Static fields initialise once, on first use of the
 * class, so a changed config value is picked up only by a new process.
 */
using System;
using System.Configuration;

namespace EvleRex
{
	public static class GlobalConstants 
	{
		public static string XMLOutputDirectory = ConfigurationManager.AppSettings["XMLOutputDirectory"] ?? "C:\\Users\\sample.user\\Documents\\Projects\\WorldModel\\XmlOutput\\";

		/// <summary>
		/// Shared and mutable; null until some caller assigns it.
		/// </summary>
		public static RichPolyhedronFlat Sphere;

		//Topography
		public static string TopologyFilesUrl = ConfigurationManager.AppSettings["TopologyFilesUrl"] ?? "C:\\Users\\sample.user\\Documents\\Projects\\WorldModel\\topographical data\\hgt output\\hgt files";
		public const long ThreeArcSecondFileSize = 2884802;
		public const long OneArcSecondFileSize = 25934402;
        public const double LandHexThreshold = .5;

        public const string ElevationUnits = "m";

        public const int NumberOfTopologyPointsToInspect = 512;

        /// <summary>
        /// These are the size of every AsciiData grid and the wrap limits in IdaCoords: 361 rows
        /// span latitude 90 to -90 and 721 columns span longitude -180 to 180 in half-degree steps.
        /// </summary>
        public const int MaxDataRows = 361;
        public const int MaxDataCols = 721;

		//Math
		public const double PIx = 3.141592653589793;
   		public const double EARTH_RADIUS = 6378.16; // Radius of the earth in KM;
		
		//Climate Data
		public static string TemperatureDataUrl = ConfigurationManager.AppSettings["TemperatureDataUrl"] ?? "C:\\Users\\sample.user\\Documents\\Projects\\WorldModel\\climate data\\summarised\\TEMPAVE_ASCII.txt";
		public const double TemperatureIdaMultiplier = .5;
		/// <summary>
		/// Raw 120 maps to 0 C, and each raw step adds 0.5 C.
		/// </summary>
		public const int TemperatureIdaOffset = -120;
		public const String TemperatureUnits = "C";

		public static string SunshineFractionDataUrl = ConfigurationManager.AppSettings["SunshineFractionDataUrl"] ?? "C:\\Users\\sample.user\\Documents\\Projects\\WorldModel\\climate data\\summarised\\SUNAVE_ASCII.txt";
		public const double SunshineFractionIdaMultiplier = 1;
		public const String SunshineFractionUnits = "%";

		public static string BiomassDataUrl = ConfigurationManager.AppSettings["BiomassDataUrl"] ?? "C:\\Users\\sample.user\\Documents\\Projects\\WorldModel\\climate data\\summarised\\BIOMASS_ASCII.txt";
		public const double BiomassIdaMultiplier = 20;
        public const String BiomassUnits = " grams of dry matter / m2 / year";

		public static string RainfallDataUrl = ConfigurationManager.AppSettings["RainfallDataUrl"] ?? "C:\\Users\\sample.user\\Documents\\Projects\\WorldModel\\climate data\\summarised\\RAINTOT_ASCII.txt";
		public const double RainfallIdaMultiplier = 50;
        public const String RainfallUnits = " mm annually";
		
		/// <summary>
		/// Used for grids whose raw values need scaling only.
		/// </summary>
		public const int ZeroIdaOffset = 0;

		/// <summary>
		/// Selects which of the four read methods (1 to 4) ProcessTopologyPoints uses on elevation
		/// files.
		/// </summary>
		public static int BinaryReadMethod = 1;

	}
}
