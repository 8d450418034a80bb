/*
 * Builds per-area environmental summaries. Construction loads four climate grids and the topology
 * data. A query first gets an elevation summary, and only when that marks land does it walk square
 * rings of half-degree cells outward from the focus cell. It keeps cells whose centres lie within
 * the radius in kilometres, reads the same cell from all four grids, and reduces each list to
 * counts and a rounded mean. The biomass grid's coordinate helpers serve all four grids, which
 * holds because every grid has the same dimensions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;



namespace EvleRex
{
    public struct TopologyFileToCheckData
	{
		public FileInfo FileData;
		public List<TopologyFileToCheckByteData> BytesToCheck;

		/// <summary>
		/// Only this constructor allocates the list; a default-constructed value leaves
		/// BytesToCheck null.
		/// </summary>
		public TopologyFileToCheckData(FileInfo FileInstance)
		{
			FileData = FileInstance;
			BytesToCheck = new List<TopologyFileToCheckByteData>();
		}
	}
	
	public struct TopologyFileToCheckByteData
	{
		public int ByteIndex;
		public int HexIndex;

		public TopologyFileToCheckByteData(int ByteIndex, int HexIndex)
		{
			this.ByteIndex = ByteIndex;
			this.HexIndex = HexIndex;
		}

	}
    
    public struct TopologyFileDataGroup
    {
        public int FileListIndex;
        public List<int> ByteIndexList;

        public TopologyFileDataGroup(int ParsedFileListIndex, List<int> ParsedByteIndexList)
        {
            FileListIndex = ParsedFileListIndex;
            ByteIndexList = ParsedByteIndexList;
        }

    }

    public struct TopologyFileData
    {
        public int FileListIndex;
        public int ByteIndex;
        

        public TopologyFileData(int ParsedFileListIndex, int ParsedByteIndex)
        {
            FileListIndex = ParsedFileListIndex;
            ByteIndex = ParsedByteIndex;
        }

    }

    public struct IdaData
    {
        public IdaCoords Coords;
        /// <summary>
        /// When ValidData is false, DataValue is 0 rather than a reading.
        /// </summary>
        public Boolean ValidData;
        public double DataValue;

        public IdaData(IdaCoords ParsedCoords, Boolean ParsedValidData, double ParsedDataValue)
        {
            Coords = ParsedCoords;
            ValidData = ParsedValidData;
            DataValue = ParsedDataValue;

        }

    }

    /// <summary>
    /// A default value (all zeros, LandHex false) is what queries leave in the climate parts for
    /// non-land areas.
    /// </summary>
    public struct AreaDataSummary
    {
        public TopologyDataTypeSummary ElevationData;
        public ClimateDataTypeSummary BiomassData;
        public ClimateDataTypeSummary SunshineFractionData;
        public ClimateDataTypeSummary TemperatureData;
        public ClimateDataTypeSummary RainfallData;

        public AreaDataSummary(TopologyDataTypeSummary ParsedElevationData, ClimateDataTypeSummary ParsedBiomassData, ClimateDataTypeSummary ParsedSunshineFractionData, ClimateDataTypeSummary ParsedTemperatureData, ClimateDataTypeSummary ParsedRainfallData)
        {
            ElevationData = ParsedElevationData;
            BiomassData = ParsedBiomassData;
            SunshineFractionData = ParsedSunshineFractionData;
            TemperatureData = ParsedTemperatureData;
            RainfallData = ParsedRainfallData;

        }

    }

    public struct TopologyDataTypeSummary
    {
        public bool LandHex;
        public int InvalidDataCount;
        public int ValidDataCount;
        public double AverageDataValue;
        public int MaxDataValue;
        public int MinDataValue;
        public double StandardDeviation;

        public TopologyDataTypeSummary(bool ParsedLandHex, int ParsedInvalidDataCount, int ParsedValidDataCount, double ParsedAverageDataValue, int ParsedMaxDataValue, int ParsedMinDataValue, double ParsedStandardDeviation)
        {
            LandHex = ParsedLandHex;
            InvalidDataCount = ParsedInvalidDataCount;
            ValidDataCount = ParsedValidDataCount;
            AverageDataValue = ParsedAverageDataValue;
            MaxDataValue = ParsedMaxDataValue;
            MinDataValue = ParsedMinDataValue;
            StandardDeviation = ParsedStandardDeviation;

        }

        public string GetTopologyDataTypeSummaryString()
        {
            // The average is not part of the text.
            return " (" + ValidDataCount + " valid points, " + InvalidDataCount + " invalid points. Max: " + MaxDataValue + " Min: " + MinDataValue + " StdDev: " + StandardDeviation + ")";
        }

    }

    public struct ClimateDataTypeSummary
    {
        public int InvalidDataCount;
        public int ValidDataCount;
        public double AverageDataValue;

        public ClimateDataTypeSummary(int ParsedInvalidDataCount, int ParsedValidDataCount, double ParsedAverageDataValue)
        {
            InvalidDataCount = ParsedInvalidDataCount;
            ValidDataCount = ParsedValidDataCount;
            AverageDataValue = ParsedAverageDataValue;

        }

        public string GetClimateDataTypeSummaryString()
        {
            return " (" + ValidDataCount + " valid points, " + InvalidDataCount + " invalid points)";
        }


    }

    public struct IdaCoords
    {
        public int Row;
        public int Col;

        public IdaCoords(int ParsedRow, int ParsedCol)
        {

            // Wraps any index into the grid, negatives by repeated adding and large values by
            // modulo: row -1 becomes 360, column 721 becomes 0 and column -2 becomes 719. Rings
            // that pass a pole row or the antimeridian therefore continue on the opposite edge.
            while (ParsedRow < 0){
                ParsedRow += GlobalConstants.MaxDataRows;
            }
            while (ParsedCol < 0){
                ParsedCol += GlobalConstants.MaxDataCols;
            }

            ParsedRow %= GlobalConstants.MaxDataRows;
            ParsedCol %= GlobalConstants.MaxDataCols;

            Row = ParsedRow;
            Col = ParsedCol;

        }
    }

    public struct LatLng
    {
        public double Lat;
        public double Lng;

        public LatLng(double ParsedLat, double ParsedLng)
        {
            Lat = ParsedLat;
            Lng = ParsedLng;

        }

    }

	class GlobalDataWrapper
	{

		public AsciiData TemperatureData;
		public AsciiData SunshineFractionData;
		public AsciiData BiomassData;
        public AsciiData RainfallData;
		public TopologyData TopologyData;

		public GlobalDataWrapper()
		{
            // Every grid file is read in full here, so construction throws if any file is missing
            // or malformed.
            BiomassData = new AsciiData(GlobalConstants.BiomassDataUrl, GlobalConstants.BiomassIdaMultiplier, GlobalConstants.ZeroIdaOffset);
            SunshineFractionData = new AsciiData(GlobalConstants.SunshineFractionDataUrl, GlobalConstants.SunshineFractionIdaMultiplier, GlobalConstants.ZeroIdaOffset);
            TemperatureData = new AsciiData(GlobalConstants.TemperatureDataUrl, GlobalConstants.TemperatureIdaMultiplier, GlobalConstants.TemperatureIdaOffset);
            RainfallData = new AsciiData(GlobalConstants.RainfallDataUrl, GlobalConstants.RainfallIdaMultiplier, GlobalConstants.ZeroIdaOffset);
            TopologyData = new TopologyData(GlobalConstants.TopologyFilesUrl);
		}

		//For the polygons of the EvleRex
        public AreaDataSummary SummariseDataValuesFromLatLngRadius(int PolygonIndex, LatLng Focus, double Radius) {

			// Elevation comes from the precomputed point list at PolygonIndex, which must be a
			// valid index; the climate search below matches the one in
			// GetDataValuesFromLatLngRadius.
			AreaDataSummary AreaData = new AreaDataSummary();

			AreaData.ElevationData = TopologyData.GetTopologyDataTypeSummaryFromPointsFound( TopologyData.polygonElevationPointsList[PolygonIndex]);

			// For non-land areas the four climate summaries stay at their zero defaults.
			if (AreaData.ElevationData.LandHex){

				// Radius is compared with kilometres from GetGeodesicDistance. At the equator with
				// radius 100, offsets 0 and 1 give 9 cells (about 55.6 km to side neighbours and
				// 78.6 km diagonally), while every ring-2 cell is at least about 111 km away, so
				// ring 2 ends the search.
				IdaCoords CentralIdaPoint = BiomassData.getRowColFromLatLng(Focus);	
				int CurrentOffset = 0;
				List<IdaData> BiomassDataSummary = new List<IdaData>();
				List<IdaData> SunshineFractionDataSummary = new List<IdaData>();
				List<IdaData> TemperatureDataSummary = new List<IdaData>();
				List<IdaData> RainfallDataSummary = new List<IdaData>();

				bool ValidIdaDataPointCheck = false;

				// Each pass handles one ring, and the first ring with no cell inside the radius
				// ends the search.
				while(!ValidIdaDataPointCheck){

					List<IdaData> CurrentIdaDataListToAdd = new List<IdaData>();
					List<IdaData> CurrentSunshineFractionDataListToAdd = new List<IdaData>();
					List<IdaData> CurrentTemperatureDataListToAdd = new List<IdaData>();
					List<IdaData> CurrentRainfallDataListToAdd = new List<IdaData>();

					List<IdaCoords> ListToCheck = BiomassData.GetCoordsListToCheck(CentralIdaPoint, CurrentOffset);

					foreach (IdaCoords CoordToCheck in ListToCheck){

						LatLng CurrentLatLng = BiomassData.getLatLngFromRowCol(CoordToCheck);

						if (BiomassData.GetGeodesicDistance(Focus, CurrentLatLng) <= Radius){

							CurrentIdaDataListToAdd.Add(BiomassData.GetDataValueFromIdaPoint(CoordToCheck));
							CurrentSunshineFractionDataListToAdd.Add(SunshineFractionData.GetDataValueFromIdaPoint(CoordToCheck));
							CurrentTemperatureDataListToAdd.Add(TemperatureData.GetDataValueFromIdaPoint(CoordToCheck));
							CurrentRainfallDataListToAdd.Add(RainfallData.GetDataValueFromIdaPoint(CoordToCheck));
						}

					}


					// Offset 181 also ends the loop, and the cells of that ring are dropped, so
					// rings 0 to 180 at most contribute.
					if (CurrentIdaDataListToAdd.Count == 0 || CurrentOffset > 180){
						ValidIdaDataPointCheck = true;

						//Catch to include values if no Ida points found
						if (BiomassDataSummary.Count == 0){

							// The summary can be empty here only when offset 0 already failed, so
							// this adds just the centre cell even though it lies outside the
							// radius, giving small areas one reading.
							foreach (IdaCoords CoordToCheck in ListToCheck){
								BiomassDataSummary.Add(BiomassData.GetDataValueFromIdaPoint(CoordToCheck));
								SunshineFractionDataSummary.Add(SunshineFractionData.GetDataValueFromIdaPoint(CoordToCheck));
								TemperatureDataSummary.Add(TemperatureData.GetDataValueFromIdaPoint(CoordToCheck));
								RainfallDataSummary.Add(RainfallData.GetDataValueFromIdaPoint(CoordToCheck));
							}

						}

					}
					else{
						// A ring's readings are merged only after the ring counts as in range, so
						// the ring that ends the search adds nothing.
						BiomassDataSummary.AddRange(CurrentIdaDataListToAdd);
						SunshineFractionDataSummary.AddRange(CurrentSunshineFractionDataListToAdd);
						TemperatureDataSummary.AddRange(CurrentTemperatureDataListToAdd);
						RainfallDataSummary.AddRange(CurrentRainfallDataListToAdd);
					}

					CurrentOffset++;
				}



				AreaData.BiomassData = GetClimateDataTypeSummary(BiomassDataSummary);
				AreaData.SunshineFractionData = GetClimateDataTypeSummary(SunshineFractionDataSummary);
				AreaData.TemperatureData = GetClimateDataTypeSummary(TemperatureDataSummary);
                AreaData.RainfallData = GetClimateDataTypeSummary(RainfallDataSummary);

			}



			return AreaData;
		}

		//For any provided Lat Lng and radius
		public AreaDataSummary GetDataValuesFromLatLngRadius(LatLng Focus, double Radius)
        {
            
			// This runs the same ring search as SummariseDataValuesFromLatLngRadius, but elevation
			// is computed from the focus and radius directly, and non-land returns before any
			// climate grid is read.
			AreaDataSummary AreaData = new AreaDataSummary();
            IdaCoords CentralIdaPoint = BiomassData.getRowColFromLatLng(Focus);
			int CurrentOffset = 0;
			List<IdaData> BiomassDataSummary = new List<IdaData>();
			List<IdaData> SunshineFractionDataSummary = new List<IdaData>();
			List<IdaData> TemperatureDataSummary = new List<IdaData>();
            List<IdaData> RainfallDataSummary = new List<IdaData>();

			bool ValidIdaDataPointCheck = false;

			AreaData.ElevationData = TopologyData.GetElevationData(Focus, Radius);
			// Non-land returns with only ElevationData set; the climate fields stay zero.
			if (!AreaData.ElevationData.LandHex) {
				return AreaData;
			}

			while(!ValidIdaDataPointCheck){

			    List<IdaData> CurrentIdaDataListToAdd = new List<IdaData>();
			    List<IdaData> CurrentSunshineFractionDataListToAdd = new List<IdaData>();
			    List<IdaData> CurrentTemperatureDataListToAdd = new List<IdaData>();
			    List<IdaData> CurrentRainfallDataListToAdd = new List<IdaData>();

			    List<IdaCoords> ListToCheck = BiomassData.GetCoordsListToCheck(CentralIdaPoint, CurrentOffset);

				foreach (IdaCoords CoordToCheck in ListToCheck){

			        LatLng CurrentLatLng = BiomassData.getLatLngFromRowCol(CoordToCheck);

        		    if (BiomassData.GetGeodesicDistance(Focus, CurrentLatLng) <= Radius){

				        CurrentIdaDataListToAdd.Add(BiomassData.GetDataValueFromIdaPoint(CoordToCheck));
				        CurrentSunshineFractionDataListToAdd.Add(SunshineFractionData.GetDataValueFromIdaPoint(CoordToCheck));
				        CurrentTemperatureDataListToAdd.Add(TemperatureData.GetDataValueFromIdaPoint(CoordToCheck));
				        CurrentRainfallDataListToAdd.Add(RainfallData.GetDataValueFromIdaPoint(CoordToCheck));
			        }

		        }


				// The search stops at the first ring with no cell in range or after offset 180; as
				// above, the fallback adds only the centre cell.
				if (CurrentIdaDataListToAdd.Count == 0 || CurrentOffset > 180){
					ValidIdaDataPointCheck = true;

					//Catch to include values if no Ida points found
					if (BiomassDataSummary.Count == 0){

						foreach (IdaCoords CoordToCheck in ListToCheck){
						    BiomassDataSummary.Add(BiomassData.GetDataValueFromIdaPoint(CoordToCheck));
						    SunshineFractionDataSummary.Add(SunshineFractionData.GetDataValueFromIdaPoint(CoordToCheck));
						    TemperatureDataSummary.Add(TemperatureData.GetDataValueFromIdaPoint(CoordToCheck));
						    RainfallDataSummary.Add(RainfallData.GetDataValueFromIdaPoint(CoordToCheck));
				        }

					}

				}
				else{
				    BiomassDataSummary.AddRange(CurrentIdaDataListToAdd);
				    SunshineFractionDataSummary.AddRange(CurrentSunshineFractionDataListToAdd);
				    TemperatureDataSummary.AddRange(CurrentTemperatureDataListToAdd);
				    RainfallDataSummary.AddRange(CurrentRainfallDataListToAdd);
				}

				CurrentOffset++;
			}

			AreaData.BiomassData = GetClimateDataTypeSummary(BiomassDataSummary);
			AreaData.SunshineFractionData = GetClimateDataTypeSummary(SunshineFractionDataSummary);
			AreaData.TemperatureData = GetClimateDataTypeSummary(TemperatureDataSummary);
            AreaData.RainfallData = GetClimateDataTypeSummary(RainfallDataSummary);

			return AreaData;
		}

		/// <summary>
		/// Splits readings by ValidData: 10, 20 and one invalid give 1 invalid, 2 valid and a mean
		/// of 15. An empty or all-invalid list gives mean 0, which only the counts tell apart from
		/// a real zero.
		/// </summary>
		public ClimateDataTypeSummary GetClimateDataTypeSummary(List<IdaData> DataSet)
		{
			int InvalidDataCheck = 0;
			List<double> ValidDataValue = new List<double>();

			foreach(IdaData DataPoint in DataSet){
                if (DataPoint.ValidData){
					ValidDataValue.Add(DataPoint.DataValue);
				}else{
					InvalidDataCheck++;
				}
			}

			return new ClimateDataTypeSummary(InvalidDataCheck, ValidDataValue.Count, ( ValidDataValue.Count == 0 ? 0 : Math.Round(ValidDataValue.Average(), 2) ));

		}

	}
}
