/*
 * Reads elevation samples from a folder of .hgt tiles, one tile per whole degree of latitude and
 * longitude. The constructor scans the folder into SortedFileList. GetTopologyFileName and
 * GetTopologyFileData map a point to a tile's position in that list and a byte offset into the
 * tile, and each sample is read as two bytes with the first byte high. GetElevationData samples
 * and summarises one location in a single pass. The other route has two phases:
 * StoreTopologyPointsToCheck queues offsets on each tile for many cells, then
 * ProcessTopologyPoints, called once per tile, reads them into polygonElevationPointsList.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Globalization;

namespace EvleRex
{
	internal class TopologyData
	{
		#region fields and contructors

		public string RootUrl = "";

		/// <summary>
		/// Keyed by lower-case file name. A FileListIndex is a position in this sorted order, so it
		/// stays valid only while the list is unchanged.
		/// </summary>
		public SortedList<string, TopologyFileToCheckData> SortedFileList = new SortedList<string, TopologyFileToCheckData>();

		/// <summary>
		/// One list of raw values per cell, indexed by HexIndex. Neither method that adds to it
		/// creates entries, so they must exist first.
		/// </summary>
		public List<List<int>> polygonElevationPointsList = new List<List<int>>();

		// ---------------------------------------------------------------------
		// Input: ParsedRootUrl
		// Output: Initialises the TopologyData object
		//
		// This function transfers the ParsedRootUrl to the RootUrl property
		// and then fills the SortedFileList property by calling the
		// getTopologyFiles function.
		//
		// This function requires a folder on the disc containing a number of
		// files containing elevation data.
		//
		// ---------------------------------------------------------------------

		public TopologyData(string ParsedRootUrl)
		{
			RootUrl = ParsedRootUrl;

			getTopologyFiles();
		}

		#endregion

		#region new cell method

		/// <summary>
		/// Phase one for a cell: tags each sampled point's offset with HexIndex and queues it on
		/// its tile. A point with no tile gets 0 at once, which the summary counts as invalid.
		/// </summary>
		public void StoreTopologyPointsToCheck(int HexIndex, LatLng Focus, double Radius)
		{
			List<LatLng> PointsList = GetDistributedListOfPoints(Focus, Radius, GlobalConstants.NumberOfTopologyPointsToInspect);
			foreach (LatLng Point in PointsList)
			{
				TopologyFileData FileData = GetTopologyFileData(Point);

				if (FileData.FileListIndex == -1)
				{
					polygonElevationPointsList[HexIndex].Add(0);
				}
				else
				{
					SortedFileList.Values[FileData.FileListIndex].BytesToCheck.Add(new TopologyFileToCheckByteData(FileData.ByteIndex, HexIndex));
				}
			}

		}

		/// <summary>
		/// Phase two for one tile: GlobalConstants.BinaryReadMethod picks how the queued offsets
		/// are read, and only values 1 to 4 read anything. The queue is not cleared here, so a
		/// second call on the same entry appends the values again.
		/// </summary>
		public void ProcessTopologyPoints(TopologyFileToCheckData FileToCheckData)
		{
			// Returning early means no file is opened, and method 4 never sees its min and max
			// still at their start values.
			if (FileToCheckData.BytesToCheck.Count == 0)
			{
				return;
			}

			if(GlobalConstants.BinaryReadMethod == 1)
			{

				using (BinaryReader reader = new BinaryReader(File.Open(FileToCheckData.FileData.FullName, FileMode.Open, FileAccess.Read, FileShare.Read)))
				{
					foreach (TopologyFileToCheckByteData BytesToCheckData in FileToCheckData.BytesToCheck)
					{
						reader.BaseStream.Seek(BytesToCheckData.ByteIndex, SeekOrigin.Begin);
						Byte b1 = reader.ReadByte();
						Byte b2 = reader.ReadByte();
						int DataValue = 256 * b1 + b2;
						polygonElevationPointsList[BytesToCheckData.HexIndex].Add(DataValue);
					}
				}
			}

			if (GlobalConstants.BinaryReadMethod == 2)
			{
				// Method 2 loads the whole tile once and indexes it directly, so it needs no
				// seeks.
				Byte[] bytes = File.ReadAllBytes(FileToCheckData.FileData.FullName);
				foreach (TopologyFileToCheckByteData BytesToCheckData in FileToCheckData.BytesToCheck)
				{
					int v = 256 * bytes[BytesToCheckData.ByteIndex] + bytes[BytesToCheckData.ByteIndex + 1];
					polygonElevationPointsList[BytesToCheckData.HexIndex].Add(v);
				}
			}

			if (GlobalConstants.BinaryReadMethod == 3)
			{
				Byte[] bytes = new Byte[2];
				using (BinaryReader reader = new BinaryReader(File.Open(FileToCheckData.FileData.FullName, FileMode.Open, FileAccess.Read, FileShare.Read)))
				{
					foreach (TopologyFileToCheckByteData BytesToCheckData in FileToCheckData.BytesToCheck)
					{
						reader.BaseStream.Position = BytesToCheckData.ByteIndex;
						reader.Read(bytes, 0, 2);
						int v = 256 * bytes[0] + bytes[1];
						polygonElevationPointsList[BytesToCheckData.HexIndex].Add(v);
					}
				}
			}

			if (GlobalConstants.BinaryReadMethod == 4)
			{
				// find min and max, then read in block

				int minByteIndex = 100000000;
				int maxByteIndex = -1;
				foreach (TopologyFileToCheckByteData BytesToCheckData in FileToCheckData.BytesToCheck)
				{
					if (BytesToCheckData.ByteIndex > maxByteIndex)
					{
						maxByteIndex = BytesToCheckData.ByteIndex;
					}
					if (BytesToCheckData.ByteIndex < minByteIndex)
					{
						minByteIndex = BytesToCheckData.ByteIndex;
					}
				}
				// Each sample is two bytes, so the block must reach one byte past the highest
				// offset: for offsets 10 and 40, maxByteIndex becomes 41 and blockSize 32,
				// covering bytes 10 to 41.
				maxByteIndex ++;


				int blockSize = maxByteIndex - minByteIndex + 1 ;
				Byte[] blockData = new Byte[blockSize];
					
				using (BinaryReader reader = new BinaryReader(File.Open(FileToCheckData.FileData.FullName, FileMode.Open, FileAccess.Read, FileShare.Read)))
				{
					reader.BaseStream.Position = minByteIndex;
					reader.Read(blockData, 0, blockSize);
					foreach (TopologyFileToCheckByteData BytesToCheckData in FileToCheckData.BytesToCheck)
					{
						int v = 256 * blockData[BytesToCheckData.ByteIndex - minByteIndex] + blockData[BytesToCheckData.ByteIndex - minByteIndex + 1];
						polygonElevationPointsList[BytesToCheckData.HexIndex].Add(v);
					}
				}
			}
		}



		#endregion
		
		#region elevation data
		// ----------------------------------------------------------------
		// Input: Focus (Lat/Lng / Radius
		// Output: TopologyDataTypeSummary structure
		//
		// This function returns elevation summary data for a given Lat/Lng
		// ----------------------------------------------------------------

		public TopologyDataTypeSummary GetElevationData(LatLng Focus, double Radius)
		{
			List<int> PointsFound = FillElevationDataPointList(Focus, Radius);
			return GetTopologyDataTypeSummaryFromPointsFound(PointsFound);
		}
		#endregion

		#region common methods

		/// <summary>
		/// Missing tiles add their zeros first, then the tile values follow grouped by tile, so the
		/// result is not in point order; the summary does not depend on order.
		/// </summary>
		public List<int> FillElevationDataPointList(LatLng Focus, double Radius)
		{
			List<int> ElevationDataheightList = new List<int>();

			List<LatLng> PointsList = GetDistributedListOfPoints(Focus, Radius, GlobalConstants.NumberOfTopologyPointsToInspect);
			List<TopologyFileData> FileDataList = new List<TopologyFileData>();
			foreach (LatLng Point in PointsList)
			{
				TopologyFileData FileData = GetTopologyFileData(Point);

				if (FileData.FileListIndex == -1)
				{
					ElevationDataheightList.Add(0);
				}
				else
				{
					FileDataList.Add(FileData);
				}
			}

			// this function reads multiple binary files by opening each file only once per hex cell

			foreach (TopologyFileDataGroup DataGroup in FileDataList.GroupBy(x => x.FileListIndex).Select(grp => new TopologyFileDataGroup
			{
				FileListIndex = grp.Key,
				ByteIndexList = grp.Select(item => item.ByteIndex).ToList(),
			}).ToList())
			{
				ElevationDataheightList.AddRange(ReadMultipleBinaryElevationDataPoints(DataGroup));
			}

			return ElevationDataheightList;
		}

		/// <summary>
		/// Opens the tile once and reads each offset as a high-byte-first pair, giving 0 to 65535.
		/// </summary>
		public List<int> ReadMultipleBinaryElevationDataPoints(TopologyFileDataGroup DataGroup)
		{
			List<int> ElevationDataheightList = new List<int>();

			using (BinaryReader reader = new BinaryReader(File.Open(SortedFileList.Values[DataGroup.FileListIndex].FileData.FullName, FileMode.Open, FileAccess.Read, FileShare.Read)))
			{
				foreach (int ByteIndex in DataGroup.ByteIndexList)
				{
					reader.BaseStream.Seek(ByteIndex, SeekOrigin.Begin);
					Byte b1 = reader.ReadByte();
					Byte b2 = reader.ReadByte();
					ElevationDataheightList.Add(256 * b1 + b2);
				}
			}

			return ElevationDataheightList;
		}

		/// <summary>
		/// Spiral: the bearing makes 20 full turns across the points, and the distance grows with
		/// the square root of i/NumberOfPoints, which spreads the points evenly by area. With 100
		/// points, i = 25 is at bearing 10π and half the radius; i = 0 is Focus itself.
		/// </summary>
		public List<LatLng> GetDistributedListOfPoints(LatLng Focus, double Radius, int NumberOfPoints)
		{
			List<LatLng> ReturnList = new List<LatLng>();

			for (int i = 0; i < NumberOfPoints; i++)
			{
				double Bearingvalue = ((float)i / NumberOfPoints) * 20 * 2 * Math.PI;
				double DistanceForThisPoint = Radius * Math.Sqrt(((float)i / NumberOfPoints));
				LatLng Result = FindPointAtDistanceFrom(Focus, Bearingvalue, DistanceForThisPoint);
				ReturnList.Add(Result);
			}

			return ReturnList;
		}

		/// <summary>
		/// Great-circle destination; the bearing is in radians from north, and the distance uses
		/// the same unit as GlobalConstants.EARTH_RADIUS. Longitude is not wrapped here;
		/// GetTopologyFileName wraps it.
		/// </summary>
		public static LatLng FindPointAtDistanceFrom(LatLng startPoint, double initialBearingRadians, double distanceKilometres)
		{
			double distRatio = distanceKilometres / GlobalConstants.EARTH_RADIUS;
			double distRatioSine = Math.Sin(distRatio);
			double distRatioCosine = Math.Cos(distRatio);
			double startLatRad = DegreesToRadians(startPoint.Lat);
			double startLonRad = DegreesToRadians(startPoint.Lng);
			double startLatCos = Math.Cos(startLatRad);
			double startSinLat = Math.Sin(startLatRad);
			double endLatRads = Math.Asin((startSinLat * distRatioCosine) + (startLatCos * distRatioSine * Math.Cos(initialBearingRadians)));
			double endLonRads = startLonRad + Math.Atan2(Math.Sin(initialBearingRadians) * distRatioSine * startLatCos, distRatioCosine - startSinLat * Math.Sin(endLatRads));
			return new LatLng
			{
				Lat = RadiansToDegrees(endLatRads),
				Lng = RadiansToDegrees(endLonRads)
			};
		}

		public static double DegreesToRadians(double degrees)
		{
			return degrees * (Math.PI / 180.0);
		}

		public static double RadiansToDegrees(double radians)
		{
			return (180.0 / Math.PI) * radians;
		}

		/// <summary>
		/// Zero counts as missing, whether it comes from an absent tile or a zero reading. LandHex
		/// compares the share of non-zero values with GlobalConstants.LandHexThreshold; for an
		/// empty list the share is NaN, so LandHex is false.
		/// </summary>
		public TopologyDataTypeSummary GetTopologyDataTypeSummaryFromPointsFound(List<int> PointsFound)
		{
			TopologyDataTypeSummary Result = new TopologyDataTypeSummary();
			int InvalidPointsCount = 0;
			List<int> ValidPointsFound = new List<int>();

			foreach (int PointValue in PointsFound)
			{
				if (PointValue != 0)
				{
					ValidPointsFound.Add(PointValue);
				}
				else
				{
					InvalidPointsCount++;
				}
			}

			Result.LandHex = ((double)ValidPointsFound.Count / (ValidPointsFound.Count + InvalidPointsCount)) > GlobalConstants.LandHexThreshold;
			Result.InvalidDataCount = InvalidPointsCount;
			Result.ValidDataCount = ValidPointsFound.Count;
			Result.AverageDataValue = ValidPointsFound.Count == 0 ? 0 : Math.Round(ValidPointsFound.Average(), 2);
			Result.MinDataValue = ValidPointsFound.Count == 0 ? 0 : ValidPointsFound.Min();
			Result.MaxDataValue = ValidPointsFound.Count == 0 ? 0 : ValidPointsFound.Max();
			Result.StandardDeviation = StandardDeviation(ValidPointsFound);

			return Result;
		}

		/// <summary>
		/// Welford's running mean and sum of squared deviations. After the loop k is the count plus
		/// one, so k - 2 is the count minus one. For 2, 4, 6: the mean is 4, s is 8 and the result
		/// is 2.
		/// </summary>
		public static double StandardDeviation(List<int> valueList)
		{
			double m = 0.0;
			double s = 0.0;
			int k = 1;
			foreach (int value in valueList)
			{
				double tmpM = m;
				m += (value - tmpM) / k;
				s += (value - tmpM) * (value - m);
				k++;
			}
			return Math.Sqrt(s / (k - 2));
		}


		/// <summary>
		/// SortedList.Values throws for a FileListIndex of -1, so callers must check for it first.
		/// </summary>
		public int ReadBinaryElevationData(TopologyFileData FileData)
		{
			using (BinaryReader reader = new BinaryReader(File.Open(SortedFileList.Values[FileData.FileListIndex].FileData.FullName, FileMode.Open, FileAccess.Read, FileShare.Read)))
			{
				reader.BaseStream.Seek(FileData.ByteIndex, SeekOrigin.Begin);
				Byte b1 = reader.ReadByte();
				Byte b2 = reader.ReadByte();
				return 256 * b1 + b2;
			}
		}

		public TopologyFileData GetTopologyFileData(LatLng Focus)
		{
			TopologyFileData Result = new TopologyFileData();
			string TopologyFileName = GetTopologyFileName(Focus);
			Result.FileListIndex = SortedFileList.IndexOfKey(TopologyFileName);

			if (Result.FileListIndex == -1)
			{
				Result.ByteIndex = -1;
				return Result;
			}

			double FractionFromNorthEdge;

			// Rows count from the tile's north edge and columns from its west edge. Latitude 45.25
			// (tile n45, north edge 46) gives 0.75, and -12.3 (tile s13) gives 0.3; longitude 10.5
			// gives 0.5, and -45.7 (west edge -46) gives 0.3.
			if (Focus.Lat < 0)
			{
				FractionFromNorthEdge = Math.Abs(Focus.Lat - Math.Truncate(Focus.Lat));
			}
			else
			{
				FractionFromNorthEdge = 1 - (Focus.Lat - Math.Truncate(Focus.Lat));
			}

			double FractionFromWestEdge;

			if (Focus.Lng < 0)
			{
				FractionFromWestEdge = 1 - Math.Abs(Focus.Lng - Math.Truncate(Focus.Lng));
			}
			else
			{
				FractionFromWestEdge = Focus.Lng - Math.Truncate(Focus.Lng);
			}

			int RowCount, ColCount;

			// A file of exactly OneArcSecondFileSize bytes is read as a 3601 grid, and any other
			// length as a 1201 grid.
			if (this.SortedFileList.Values[Result.FileListIndex].FileData.Length == GlobalConstants.OneArcSecondFileSize)
			{
				RowCount = 3601;
				ColCount = 3601;
			}
			else
			{
				RowCount = 1201;
				ColCount = 1201;
			}

			int Col = (int)Math.Floor(FractionFromWestEdge * ColCount);
			int Row = (int)Math.Floor(FractionFromNorthEdge * RowCount);

			// On a 1201 grid, the point 45.25, 10.5 gives Row 900 and Col 600, so the offset is
			// 1201*2*899 + 2*599 = 2160596.
			int ElevationDataArrayIndex = 0;

			if (Row > 0)
			{
				ElevationDataArrayIndex += ColCount * 2 * (Row - 1);
			}

			if (Col > 0)
			{
				ElevationDataArrayIndex += 2 * (Col - 1);
			}

			Result.ByteIndex = ElevationDataArrayIndex;

			return Result;
		}

		/// <summary>
		/// Latitude uses the floor north of the equator and the ceiling of its magnitude south of
		/// it, and longitude works the same way. So 45.25, 10.5 gives n45e010.hgt, and -12.3, -45.7
		/// gives s13w046.hgt.
		/// </summary>
		public string GetTopologyFileName(LatLng Focus)
		{
			string FileName = "";

			if (Focus.Lat < 0)
			{
				FileName += "S" + PadWithLeadingZeroes(Math.Ceiling(Math.Abs(Focus.Lat)).ToString(CultureInfo.InvariantCulture), 2);
			}
			else
			{
				FileName += "N" + PadWithLeadingZeroes(Math.Floor(Math.Abs(Focus.Lat)).ToString(CultureInfo.InvariantCulture), 2);
			}

			// A single wrap into -180 up to, but not including, 180, so 190 becomes -170 and gives
			// w170.
			if (Focus.Lng >= 180)
			{
				Focus.Lng = Focus.Lng - 360;
			}

			if (Focus.Lng < -180)
			{
				Focus.Lng = Focus.Lng + 360;
			}

			if (Focus.Lng < 0)
			{
				FileName += "W";
			}
			else
			{
				FileName += "E";
			}

			if (Focus.Lng < 0)
			{
				FileName += PadWithLeadingZeroes(Math.Ceiling(Math.Abs(Focus.Lng)).ToString(CultureInfo.InvariantCulture), 3);
			}
			else
			{
				FileName += PadWithLeadingZeroes(Math.Floor(Math.Abs(Focus.Lng)).ToString(CultureInfo.InvariantCulture), 3);
			}

			FileName += ".hgt";

			return FileName.ToLower();
		}

		/// <summary>
		/// Prefixes seven zeros and keeps the last FinalLength characters, so 5 with length 3
		/// becomes 005.
		/// </summary>
		public string PadWithLeadingZeroes(string InputString, int FinalLength)
		{
			string StringToPad = "0000000" + InputString;
			return StringToPad.Substring(StringToPad.Length - FinalLength);
		}

		// ---------------------------------------------------------------
		// Input: None
		// Output: None
		//
		// This function fills the SortedFileList with the files found
		// anywhere under the RootUrl, keyed by lower case file name.
		// ---------------------------------------------------------------

		public void getTopologyFiles()
		{
			DirectoryInfo dir = new DirectoryInfo(this.RootUrl);

			// Keeps the first file found for each name, so a name that appears in several
			// subfolders loads only one copy.
			var files = dir.GetFiles("*", SearchOption.AllDirectories).GroupBy(x => x.Name).Select(x => x.First()).ToList();

			foreach (FileInfo file in files)
			{
				SortedFileList.Add(file.Name.ToLower(), new TopologyFileToCheckData(file));
			}
		}
		#endregion
	}
}
