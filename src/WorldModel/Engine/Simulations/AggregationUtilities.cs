/*
 * Fills a pair of caller-owned arrays with, for each population property, the plain sum across
 * populations and an average weighted by each population's size. The arrays are overwritten in
 * place and must be at least as long as the property arrays copied into them. Empty input or a
 * combined size of zero clears both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WorldModel.Engine.Models;

namespace WorldModel.Engine.Simulations
{
	public static class AggregationUtilities
	{
		public static void RecalculateAggregates(IEnumerable<Population> populations, ref float[] totals, ref float[] averages)
		{
			// The sequence is enumerated several times below, so it must yield the same items in
			// the same order each time.
			int count = populations.Count();

			if (count == 0)
			{
				Array.Clear(totals, 0, totals.Length);
				Array.Clear(averages, 0, averages.Length);
				return;
			}

			// We can optimize the update of averages and totals, when there is only
			// one population.
			if (count == 1 && populations.First().CurrentState.SizeProperty > 0)
			{
				Array.Copy(populations.First().CurrentState.Properties, totals, totals.Length);
				Array.Copy(populations.First().CurrentState.Properties, averages, averages.Length);
				return;
			}

			float totalSizes = 0;
			foreach (Population population in populations)
				totalSizes += population.CurrentState.SizeProperty;

			// No need to aggregate further if a cell is selected but doesn't have
			// any population in it.
			if (totalSizes == 0)
			{
				Array.Clear(totals, 0, totals.Length);
				Array.Clear(averages, 0, averages.Length);
				return;
			}

			float sizeMean = 0;
			{
				var populationsSizeFactors = new float[count];
				int i = 0;
				foreach (Population population in populations)
				{
					// Each weight is its share of the combined size; sizes 30 and 10 give 0.75 and
					// 0.25, so values 2 and 6 give a total of 8 and an average of 0.75*2 + 0.25*6
					// = 3.
					populationsSizeFactors[i] = population.CurrentState.SizeProperty / totalSizes;
					sizeMean += population.CurrentState.SizeProperty / count;
					i++;
				}
				for (int j = 0, l = totals.Length; j < l; j++)
				{
					float currentValuesSum = 0;
					float currentValuesSizeMean = 0;

					i = 0;
					foreach (Population population in populations)
					{
						var currentValue = population.CurrentState.Properties[j];
						currentValuesSum += currentValue;
						currentValuesSizeMean += currentValue * populationsSizeFactors[i];
						i++;
					}

					totals[j] = currentValuesSum;
					averages[j] = currentValuesSizeMean;
				}

				int sizePropertyIndex = populations.First().CurrentState._populationSizePropertyIndex;
				// The size entry itself is replaced by the plain mean, not a weighted one; sizes
				// 30 and 10 give an average size of 20.
				averages[sizePropertyIndex] = sizeMean;
			}
		}
	}
}
