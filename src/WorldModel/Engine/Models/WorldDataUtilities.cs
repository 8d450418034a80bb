/*
 * Converts between a running Simulation and a WorldData snapshot. Saving copies only the current
 * turn, keeping just the identities and populations alive on it plus every cell's properties and
 * the whole journey tree. Loading first checks that the snapshot has exactly the map's set of cell
 * ids, builds a fresh Simulation, then restores cell properties, the journey tree, identities and
 * finally populations, matching property columns by case-insensitive name so renamed or added
 * properties get a fallback. The aggregates of every cell and identity are then recomputed from
 * the loaded values.
 */
using System.Linq;
using WorldModel.Data;
using WorldModel.Engine.Configurations;
using WorldModel.Engine.Simulations;

namespace WorldModel.Engine.Models
{
	public static class WorldDataUtilities
	{
		/// <summary>
		/// Cells are saved whole, but identities and populations are kept only if alive on the
		/// current turn; earlier remembered turns are not stored.
		/// </summary>
		public static WorldData SaveSimulationWorldData(this Simulation simulation)
		{
			return new WorldData
			{
				CurrentTurn = simulation.TurnCounter.CurrentTurn,
				PopulationProperties = simulation.PopulationProperties.Select(x => new WorldData.PopulationPropertyData
				{
					Name = x.Name,
				}).ToArray(),
				CellProperties = simulation.CellProperties.Select(x => new WorldData.CellPropertyData()
				{
					Name = x.Name,
				}).ToArray(),
				CellsData = simulation.Cells.Select(x => new WorldData.CellData()
				{
					Id = x.Id,
					PropertiesData = (float[])x.CurrentState.Properties.Clone(),
				}).ToArray(),
				IdentitiesData = simulation.Identities
					.Where(x => x.CurrentState.IsAliveNow)
					.Select(x => new WorldData.IdentityData
					{
						Id = x.Id,
						CapitalCellId = x.CapitalCell.Id,
						ParentId = x.ParentId,
						StartTurn = x.StartTurn,
						EndTurn = x.EndTurn,
						Color = x.Color,
					}).ToArray(),
				PopulationsData = simulation.Populations
					.Where(x => x.CurrentState.IsAliveNow)
					.Select(x => new WorldData.PopulationData
					{
						Id = x.Id,
						CellId = x.Cell.Id,
						IdentityId = x.CurrentState.Identity.Id,
						StartTurn = x.StartTurn,
						EndTurn = x.EndTurn,
						StackPosition = x.CurrentState.StackPosition,
						ParentId = x.ParentId,
						PropertiesData = (float[])x.CurrentState.Properties.Clone(),
					}).ToArray(),
				JourneyRootData = ToJourneyNodeData(simulation.JourneyRoot),
			};
		}

		/// <summary>
		/// Copies the tree recursively; Parent links are dropped here and rebuilt by ToJourneyNode.
		/// </summary>
		private static WorldData.JourneyNodeData ToJourneyNodeData(JourneyNode journeyNode)
		{
			return new WorldData.JourneyNodeData()
			{
				CellId = journeyNode.CellId,
				PopulationId = journeyNode.PopulationId,
				DoesPopulationStillExistInMemory = journeyNode.DoesPopulationStillExistInMemory,
				Children = journeyNode.Children.Select(ToJourneyNodeData).ToList(),
			};
		}
		private static JourneyNode ToJourneyNode(WorldData.JourneyNodeData journeyNodeData)
		{
			var newNode = new JourneyNode()
			{
				CellId = journeyNodeData.CellId,
				PopulationId = journeyNodeData.PopulationId,
				DoesPopulationStillExistInMemory = journeyNodeData.DoesPopulationStillExistInMemory,
				Children = journeyNodeData.Children.Select(ToJourneyNode).ToList(),
			};
			// Restores each child's back-link to this node, since the saved data only has
			// children.
			newNode.Children.ForEach(x => x.Parent = newNode);
			return newNode;
		}

		public static Simulation LoadSimulationFromWorldData(this SimulationConfiguration config, WorldData worldData)
		{
			// Both id lists are sorted so the order of cells in the file does not matter;
			// duplicates still count, so {1,1,2} does not match {1,2}.
			var worldDataCellIds = worldData.CellsData.Select(x => x.Id).OrderBy(x => x);
			var mapCellIds = config.CellGraph.Select(x => x.Id).OrderBy(x => x);

			// For example, saved ids {1,2,4} against map ids {1,2,3} fail here, before any
			// simulation is built.
			if (!worldDataCellIds.SequenceEqual(mapCellIds)) throw new System.Exception("This world data does not match the selected map and cannot be loaded.");

			Simulation newSimulation = new Simulation(config);

			// For each simulation cell property, the matching column in the saved data, with -1
			// treated as having no match; with simulation names Terrain and Shore and saved names
			// shore only, the mapper is [-1, 0].
			var cellPropertyMapper = newSimulation.CellProperties.Select(x => worldData.CellProperties.IndexOfMatch(xx => xx.Name.ToLower() == x.Name.ToLower())).ToArray();
			// Throws on duplicate saved cell ids.
			var cellsDataById = worldData.CellsData.ToDictionary(x => x.Id);
			for (int i = 0; i < newSimulation.Cells.Count; i++)
			{
				Cell cell = newSimulation.Cells[i];
				// The id check above means every map cell has saved data here.
				var cellData = cellsDataById[cell.Id];
				for (int j = 0; j < newSimulation.CellPropertiesCount; j++)
				{
					// Properties missing from the file keep whatever value the new Simulation gave
					// them.
					if (cellPropertyMapper[j] != -1)
						cell.CurrentState.Properties[j] = cellData.PropertiesData[cellPropertyMapper[j]];
				}
			}

			// The journey tree is set before identities are created from the saved data.
			newSimulation.JourneyRoot = ToJourneyNode(worldData.JourneyRootData);

			// Identities are created before populations, because each saved population refers to
			// its identity by id.
			foreach (var identityData in worldData.IdentitiesData)
				newSimulation.CreateIdentityFromData(identityData.Id, identityData.CapitalCellId, identityData.ParentId, identityData.journeyCellIds, identityData.StartTurn, identityData.EndTurn, identityData.Color);

			// Same name matching as for cells, but for population property columns.
			var populationPropertyMapper = newSimulation.PopulationProperties.Select(x => worldData.PopulationProperties.IndexOfMatch(xx => xx.Name.ToLower() == x.Name.ToLower())).ToArray();
			foreach (var populationData in worldData.PopulationsData)
			{
				Population population = newSimulation.CreatePopulationFromData(populationData.Id, populationData.CellId, populationData.IdentityId, populationData.StartTurn, populationData.EndTurn, populationData.StackPosition, populationData.ParentId);
				for (int i = 0; i < newSimulation.PopulationPropertiesCount; i++)
				{
					if (populationPropertyMapper[i] == -1)
						// This property didn't exist for the turn we're loading, so set it to the config's initial value.
						population.CurrentState.Properties[i] = config.PopulationProperties[i].InitialValue;
					else
						population.CurrentState.Properties[i] = populationData.PropertiesData[populationPropertyMapper[i]];
				}
			}

			// dirtyOnly is false so every aggregate is rebuilt, since the loaded property values
			// were written straight into the arrays.
			newSimulation.UpdateCellAggregates(dirtyOnly: false);
			newSimulation.UpdateIdentityAggregates(dirtyOnly: false);

			return newSimulation;
		}
	}
}
