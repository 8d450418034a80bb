/*
 * Loads one whole-globe integer grid from a space-separated text file when constructed, then
 * serves it by half-degree cell: it converts between latitude/longitude and row/column, measures
 * great-circle distance, lists square rings of cells around a centre, and scales raw values.
 * Callers turn a focus into a cell and walk rings outward. They convert each cell back to a
 * position to test its distance, then read its value.
 */
using System;
using System.Collections.Generic;
using System.IO;


namespace EvleRex
{
    public class AsciiData
    {
        /// <summary>
        /// Raw values of 254 or more mean no reading and come back as invalid with value 0.
        /// </summary>
        private const int IdaNoData = 254;
        public string FileUrl = "";
        public int[,] Dataset = new int[GlobalConstants.MaxDataRows, GlobalConstants.MaxDataCols];

        public double ValueMultiplier;
        public int ValueOffset;


        public AsciiData(String ParsedUrl, double ParsedValueMultiplier, int ParsedValueOffset)
        {
            FileUrl = ParsedUrl;
            ValueMultiplier = ParsedValueMultiplier;
            ValueOffset = ParsedValueOffset;

            // The file is read here, so a missing file or a token that int.Parse rejects makes
            // construction throw.
            ReadTextFileIntoDataArray();
        }

        public LatLng getLatLngFromRowCol(IdaCoords Point)
        {
            // Steps are half a degree: row 0 is latitude 90 and row 360 is -90; column 0 is
            // longitude -180 and column 720 is 180.
            float lng = ((float)Point.Col / 2) - 180;
            return new LatLng((((float)Point.Row / 2) - 90) * -1, lng);
        }

        public IdaCoords getRowColFromLatLng(LatLng Point)
        {
            // The cast truncates, e.g. latitude 45.3 gives 2 * 44.7 = 89.4, so row 89; IdaCoords
            // wraps any result outside the grid.
            int row = (int)(2 * (-Point.Lat + 90));
            int col = (int)(2 * (Point.Lng + 180));

            return new IdaCoords(row, col);
        }

        public double GetGeodesicDistance(LatLng Point1, LatLng Point2)
        {
			double LatitudeOneInRadians = Math.PI * Point1.Lat / 180.0;
			double LatitudeTwoInRadians = Math.PI * Point2.Lat / 180.0;
			double LongitudeDifferenceInRadians = Point1.Lng - Point2.Lng;
			LongitudeDifferenceInRadians = Math.PI * LongitudeDifferenceInRadians / 180.0;

			double distance = Math.Sin(LatitudeOneInRadians) * Math.Sin(LatitudeTwoInRadians) + Math.Cos(LatitudeOneInRadians) * Math.Cos(LatitudeTwoInRadians) * Math.Cos(LongitudeDifferenceInRadians);
			// Rounding can put the cosine just above 1 for a point on itself, where Acos gives NaN.
			distance = Math.Acos(Math.Min(distance, 1));
			distance = distance * 180.0 / Math.PI;
			// The switch on 'K' returns kilometres: points one degree apart give 69.09 miles here,
			// about 111.19 km.
			distance = distance * 60 * 1.1515;

			switch ('K')
			{
				case 'K': //Kilometers -> default
					return distance * 1.609344;
				case 'N': //Nautical Miles 
					return distance * 0.8684;
				case 'M': //Miles
					return distance;
				default:
					return distance;
			}
		}

		public List<IdaCoords> GetCoordsListToCheck(IdaCoords BasePoint, int CurrentOffset)
		{
			List<IdaCoords> CoordsList = new List<IdaCoords>();

			if (CurrentOffset == 0){
				CoordsList.Add(BasePoint);
				return CoordsList;
			}

            // Offset n lists the ring at Chebyshev distance n, which is 8n cells (offset 1: 6 on
            // the column sides plus 2 on the row sides); IdaCoords wrapping makes rings wider than
            // the grid revisit cells.
            int ColMax = BasePoint.Col + CurrentOffset;
            int ColMin = BasePoint.Col - CurrentOffset;
            int RowMax = BasePoint.Row + CurrentOffset;
            int RowMin = BasePoint.Row - CurrentOffset;

			for (int i = RowMin; i <= RowMax; i++){
				CoordsList.Add(new IdaCoords(i, ColMin));
				CoordsList.Add(new IdaCoords(i, ColMax));
			}

			for(int i = ColMin + 1; i < ColMax; i++){
				CoordsList.Add(new IdaCoords(RowMin, i));
				CoordsList.Add(new IdaCoords(RowMax, i));
			}

			return CoordsList;
		}

        public IdaData GetDataValueFromIdaPoint(IdaCoords idaPoint)
        {

            int dataValue = Dataset[idaPoint.Row, idaPoint.Col];

            if (dataValue >= IdaNoData){
                return new IdaData(idaPoint, false, 0);
            }

            // e.g. temperature raw 150 gives (150 - 120) * 0.5 = 15.
            return new IdaData(idaPoint, true, (dataValue + ValueOffset) * ValueMultiplier);

        }

        private void ReadTextFileIntoDataArray()
        {
            string text = System.IO.File.ReadAllText(FileUrl);
            int rowIndex = 0;
            int colIndex = 0;

            foreach (String rowText in text.Split('\n'))
            {
                colIndex = 0;

                // Trim drops Windows carriage returns, and empty tokens from repeated spaces are
                // skipped; cells the file never fills stay 0 and read as valid.
                foreach (String dataPoint in rowText.Trim().Split(' '))
                {
                    if (dataPoint.Trim() != "")
                    {
                        Dataset[rowIndex, colIndex] = int.Parse(dataPoint.Trim());
                        colIndex++;
                    }
                }

                rowIndex++;
            }
        }
    }
}
