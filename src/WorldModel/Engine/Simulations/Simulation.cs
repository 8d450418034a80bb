/*
 * Runs a turn-based simulation of populations and identities spread over a graph of cells, where
 * each per-turn value is read from a PreviousState and written to a CurrentState kept in step by
 * one shared TurnCounter. The constructor compiles the configured formulas, builds the cell graph
 * and runs the initial cell formulas. Each TakeTurn call then copies cell, identity and population
 * states forward, recomputes aggregates, runs migrations, joins and splits, sorts each cell's
 * populations and recomputes aggregates again. Ended populations and identities stay in their
 * lists and are recycled through stacks, while a journey graph records which cell each population
 * came from. Breakpoint checks collect hits during a turn and raise an event when it ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WorldModel.Engine.Configurations;
using WorldModel.Engine.Formulas;
using WorldModel.Engine.Formulas.Renderers;
using WorldModel.Engine.Models;
using WorldModel.Engine.Common;
using System.Drawing;
using System.Xml.Linq;
using WorldModel.Engine.Formulas.Attributes;

namespace WorldModel.Engine.Simulations
{
    public class Simulation : IDisposable
    {


        #region CONFIGURATION AND PROPERTIES

#pragma warning disable CS0649 // We set these variable at some point in the future
        /// <summary>
        /// Kept so that CreatePopulation can read the configured initial values when asked to set
        /// default properties.
        /// </summary>
        public SimulationConfiguration Configuration { get; private set; }



        /// <summary>
        /// Compiled join, split and migration formulas. Each takes an array of float arrays whose
        /// slots the caller fills, and becomes a function returning 0 when compiling yields
        /// nothing.
        /// </summary>
        public Func<float[][], float> JoinFunc;
        public Func<float[][], float> SplitFunc;
        public Func<float[][], float> MigratePotentialFunc;
        public Func<float[][], float> MigratePercentageFunc;

        /// <summary>
        /// Property definitions in configuration order. A property's position here is its index
        /// into every Properties array of cells and populations.
        /// </summary>
        public CellProperty[] CellProperties;
        public PopulationProperty[] PopulationProperties;
        /// <summary>
        /// The same population properties sorted by ComputeOrder, so an update formula can read
        /// properties already recomputed earlier in the same turn.
        /// </summary>
        public PopulationProperty[] PopulationPropertiesInOrder;

        /// <summary>
        /// Passed to every cell, identity and population created here, so all of their state
        /// histories advance together.
        /// </summary>
        public TurnCounter TurnCounter;
        public int PopulationPropertiesCount;
        public const string PopulationSizePropertyName = "size";
        /// <summary>
        /// Indexes of the named population properties, matched case-insensitively. Each stays -1
        /// when the property is absent, which is allowed for every one except size and dominance.
        /// </summary>
        public int PopulationSizePropertyIndex;
        public const string PopulationDominancePropertyName = "dominance";
        public int PopulationDominancePropertyIndex;
        public const string PopulationCapitalDistancePropertyName = "capdistance";
        public int PopulationCapitalDistancePropertyIndex;
        public const string PopulationSeaMigratePropertyName = "seamigrate";
        public int PopulationSeaMigratePropertyIndex;
        public const string PopulationIdentityAgePropertyName = "identityage";
        public int PopulationIdentityAgePropertyIndex;

        public int CellPropertiesCount;
        public const string CellTerrainPropertyName = "terrain";
        /// <summary>
        /// Terrain is required. Shore is optional and stays at index -1 when absent.
        /// </summary>
        public int CellTerrainPropertyIndex;
        public const string CellShorePropertyName = "shore";
        public int CellShorePropertyIndex;

        /// <summary>
        /// Built at the end of LoadCellsFromConfiguration. Used to resolve cell ids when restoring
        /// data and when walking the journey graph.
        /// </summary>
        public Dictionary<int, Cell> CellsById;

        /// <summary>
        /// Reciprocal of the mean distance from each cell to its first neighbour. For example, a
        /// mean of 2.0 gives 0.5, and a mean that is not positive gives 1.
        /// </summary>
        public float SpatialScaleFactor;

        // Reusable target elements
        private JourneyNode _journeyRoot = new JourneyNode
        {
            Parent = null,
            PopulationId = -1,
            CellId = -1,
            Children = new List<JourneyNode>(),
            DoesPopulationStillExistInMemory = false,
        };
        /// <summary>
        /// Maps a population id to its journey node. Once the JourneyRoot setter has run, the root
        /// is included under its own PopulationId. Nodes leave the map when they are pruned from
        /// the graph.
        /// </summary>
        public Dictionary<int, JourneyNode> JourneyNodesByPopulationId = new Dictionary<int, JourneyNode>();
        public List<Models.Cell> Cells = new List<Models.Cell>();
        /// <summary>
        /// Cells that have held a population at any time. The hash set answers membership and the
        /// list gives a fixed order for the per-turn loops. Cells are only ever added.
        /// </summary>
        public List<Models.Cell> CellsWhichHaveEverBeenPopulatedList = new List<Models.Cell>();
        public HashSet<Models.Cell> CellsWhichHaveEverBeenPopulatedHashSet = new HashSet<Models.Cell>();
        public List<Identity> Identities = new List<Identity>();
        /// <summary>
        /// Recycled identities and populations stay in Identities and Populations with
        /// IsInRecycleBin set, and are popped from these stacks for reuse before any new object is
        /// allocated.
        /// </summary>
        public Stack<Identity> RecyclableIdentities = new Stack<Identity>();
        public List<Population> Populations = new List<Population>();
        public Stack<Population> RecyclablePopulations = new Stack<Population>();
        /// <summary>
        /// The last ids handed out. New ids are one above them, and loading from data raises them
        /// to the highest id seen.
        /// </summary>
        public int MaximumIdentityId = 0;
        public int LastPopulationId = 0;

        private SimulationTurnLog _currentTurnLog;
        /// <summary>
        /// Turn of the last cell property update. CopyAndUpdateCellStates copies cell properties
        /// forward only while this turn is still remembered.
        /// </summary>
        private int _lastTurnACellPropertyWasUpdated;
        /// <summary>
        /// Scratch arrays for PerformJoin, allocated on first use with PopulationPropertiesCount
        /// entries.
        /// </summary>
        private float[] _dominantPopulationPropertiesCopy;
        private float[] _subservientPopulationPropertiesCopy;

        /// <summary>
        /// TurnTaken fires at the end of every turn. BreakpointsHit fires only when at least one
        /// breakpoint was recorded in that turn.
        /// </summary>
        public event EventHandler<TurnTakenEventArgs> TurnTaken;
        public event EventHandler<BreakpointHitEventArgs> BreakpointsHit;

        // Breakpointing
        List<Breakpoint> BreakpointsHitThisTurn = new List<Breakpoint>();



        /// <summary>
        /// Breakpoint switches and limits. They are read while populations update and again in
        /// EndTurn.
        /// </summary>
        public bool DoBreakpointOnInfinities;
        public bool DoBreakpointOnOutOfRange;
        public float BreakpointOutOfRangePercentage;
        public bool DoBreakpointOnConditionMet;
        public int BreakpointConditionMetPopulationPropertyIndex;
        public BreakpointOperator BreakpointConditionMetOperator;
        public float BreakpointConditionMetValue;
        public bool DoBreakpointOnTurn;
        public int BreakpointTurnNumber;

        // Cleanliness
        float[][] _updateCellPropertyFuncParameters = new float[1][];
        /// <summary>
        /// Parameter arrays reused on every formula call so no array is allocated per call. Each
        /// slot count matches its formula type, and callers overwrite the slots before each call.
        /// </summary>
        float[][] _updatePopulationPropertiesFuncParameters = new float[6][];
        float[][] _migratePotentialFuncParameters = new float[10][];
        /// <summary>
        /// Special-parameter arrays are indexed by SpecialParameterIndex and passed as the last
        /// slot of the migration-potential and merge formulas.
        /// </summary>
        float[] _migratePotentialSpecialParameters = new float[(int)SpecialParameterIndex.MAX];
        float[][] _migratePercentageFuncParameters = new float[9][];
        /// <summary>
        /// Created without a fixed seed, so sea routes differ from one run to the next.
        /// </summary>
        Random _seaMigrationRandom = new Random();
        float[][] _joinFuncParameters = new float[2][];
        float[][] _mergeFuncParameters = new float[8][];
        float[] _mergeFuncSpecialParameters = new float[(int)SpecialParameterIndex.MAX];
        float[][] _splitFuncParameters = new float[6][];
#pragma warning restore CS0649 // We set these variable at some point in the future

        #endregion

        /// <summary>
        /// The order matters. Building cells needs the property counts and the terrain and shore
        /// indexes set by the first call, and the initial formulas read the loaded cell values.
        /// </summary>
        public Simulation(SimulationConfiguration configuration)
        {
            Configuration = configuration;
            TurnCounter = new TurnCounter(configuration.TurnsToRemember);
            LoadFormulasAndPropertiesFromConfiguration(configuration);
            LoadCellsFromConfiguration(configuration);
            InitializeCellProperties();
        }

        #region Code for rendering

        public Color GetCellPropertyColor(int cellPropertyIndex, float value)
        { var cellProperty = CellProperties[cellPropertyIndex];

            // This algorithm mixes two colors from a base value and a max value...
            var transition = (value - cellProperty.FromValue) / (cellProperty.ToValue - cellProperty.FromValue);
            // Linear blend between the two colours. For example, from 0 to 100 at value 25 gives
            // 25% of the way from FromColor to ToColor. Values outside the range snap to the end
            // colour, and NaN, from a NaN value or a 0/0 range, is drawn black.
            if (float.IsNaN(transition))
                return Color.Black;
            if (transition <= 0)
                return cellProperty.FromColor;
            if (transition >= 1)
                return cellProperty.ToColor;

            // Channels are cast to int, so fractions are dropped. For example, red going from 0 to
            // 255 at a transition of 0.5 gives 127.
            return Color.FromArgb(255,
                (int)((cellProperty.ToColor.R - cellProperty.FromColor.R) * transition + cellProperty.FromColor.R),
                (int)((cellProperty.ToColor.G - cellProperty.FromColor.G) * transition + cellProperty.FromColor.G),
                (int)((cellProperty.ToColor.B - cellProperty.FromColor.B) * transition + cellProperty.FromColor.B));
        }

        /// <summary>
        /// Same mapping as GetCellPropertyColor, using a population property's range. For example,
        /// a range of 10 to 20 with value 15 gives a transition of 0.5 and the midpoint colour; 10
        /// or less gives FromColor, and NaN gives black.
        /// </summary>
        public Color GetPopulationPropertyColor(int populationPropertyIndex, float value)
        { var populationProperty = PopulationProperties[populationPropertyIndex];

            // This algorithm mixes two colors from a base value and a max value...
            var transition = (value - populationProperty.FromValue) / (populationProperty.ToValue - populationProperty.FromValue);
            if (float.IsNaN(transition))
                return Color.Black;
            if (transition <= 0)
                return populationProperty.FromColor;
            if (transition >= 1)
                return populationProperty.ToColor;

            return Color.FromArgb(255,
                (int)((populationProperty.ToColor.R - populationProperty.FromColor.R) * transition + populationProperty.FromColor.R),
                (int)((populationProperty.ToColor.G - populationProperty.FromColor.G) * transition + populationProperty.FromColor.G),
                (int)((populationProperty.ToColor.B - populationProperty.FromColor.B) * transition + populationProperty.FromColor.B));
        }

        #endregion

        #region Initialisation

        /// <summary>
        /// Compiles every formula against the configured cell and population property names and
        /// records where the special properties sit. Must run before LoadCellsFromConfiguration,
        /// which needs the counts and indexes set here.
        /// </summary>
        public void LoadFormulasAndPropertiesFromConfiguration(SimulationConfiguration configuration)
        { var formulaCompiler = new FormulaCompiler(
                (from x in configuration.CellProperties select x.Name).ToArray(),
                (from x in configuration.PopulationProperties select x.Name).ToArray());

            // Joins, splits and migrations act only on a positive result, so the 0-returning
            // fallback turns that step off when no formula is compiled.
            JoinFunc = formulaCompiler.Compile(FormulaType.Join, configuration.JoinFormula).ToFunc() ?? (x => 0f);
            SplitFunc = formulaCompiler.Compile(FormulaType.Split, configuration.SplitFormula).ToFunc() ?? (x => 0f);
            MigratePotentialFunc = formulaCompiler.Compile(FormulaType.MigratePotential, configuration.MigratePotentialFormula).ToFunc() ?? (x => 0f);
            MigratePercentageFunc = formulaCompiler.Compile(FormulaType.MigratePercentage, configuration.MigratePercentageFormula).ToFunc() ?? (x => 0f);
            // Used by every population property that has no merge formula of its own.
            var fallbackMergeFunc = formulaCompiler.Compile(FormulaType.MergePopulationProperty, configuration.DefaultMergeFormula).ToFunc();

            CellPropertiesCount = configuration.CellProperties.Count;
            CellProperties = new CellProperty[CellPropertiesCount];
            CellTerrainPropertyIndex = -1;
            CellShorePropertyIndex = -1;
            for(int i = 0; i < CellProperties.Length; i++)
            { var cellPropertyConfiguration = configuration.CellProperties[i];
                var cellProperty = CellProperties[i] = new CellProperty
                {
                    Name = cellPropertyConfiguration.Name,
                    FromValue = cellPropertyConfiguration.FromValue,
                    FromColor = cellPropertyConfiguration.FromColor,
                    ToValue = cellPropertyConfiguration.ToValue,
                    ToColor = cellPropertyConfiguration.ToColor,
                    UpdateTurnsInterval = cellPropertyConfiguration.UpdateEveryTurns,
                    InitialFunc = formulaCompiler.Compile(FormulaType.InitialCellProperty,cellPropertyConfiguration.InitialFormula).ToFunc(),
                    UpdateFunc = formulaCompiler.Compile(FormulaType.UpdateCellProperty,cellPropertyConfiguration.UpdateFormula).ToFunc()
                };
                // Names are compared in lower case, so "Terrain" also matches. A name matching
                // neither special property leaves both indexes alone.
                if(cellProperty.Name.ToLower() == CellTerrainPropertyName.ToLower())
                    CellTerrainPropertyIndex = i;
                else if(cellProperty.Name.ToLower() == CellShorePropertyName.ToLower())
                    CellShorePropertyIndex = i;
            }
            // Among cell properties only terrain is required.
            if(CellTerrainPropertyIndex == -1)
                throw new Exception("A cell property called \n"+CellTerrainPropertyName+"\n must be provided.");

            PopulationPropertiesCount = configuration.PopulationProperties.Count;
            PopulationProperties = new PopulationProperty[PopulationPropertiesCount];
            PopulationSizePropertyIndex = -1;
            PopulationDominancePropertyIndex = -1;
            PopulationCapitalDistancePropertyIndex = -1;
            PopulationSeaMigratePropertyIndex = -1;
            PopulationIdentityAgePropertyIndex = -1;
            for (int i = 0; i < PopulationProperties.Length; i++)
            { var populationPropertyConfiguration = configuration.PopulationProperties[i];
                var populationProperty = PopulationProperties[i] = new PopulationProperty
                {
                    Name = populationPropertyConfiguration.Name,
                    FromValue = populationPropertyConfiguration.FromValue,
                    FromColor = populationPropertyConfiguration.FromColor,
                    ToValue = populationPropertyConfiguration.ToValue,
                    ToColor = populationPropertyConfiguration.ToColor,
                    DefaultValue = populationPropertyConfiguration.InitialValue,
                    ComputeOrder = populationPropertyConfiguration.ComputeOrder,

                    Index = i,
                    UpdateFunc = formulaCompiler.Compile(FormulaType.UpdatePopulationProperty,populationPropertyConfiguration.UpdateFormula).ToFunc(),
                    MergeFunc = formulaCompiler.Compile(FormulaType.MergePopulationProperty,populationPropertyConfiguration.MergeFormula).ToFunc() ?? fallbackMergeFunc,
                };

                // Special case properties:
                if(populationProperty.Name.ToLower() == PopulationSizePropertyName.ToLower())
                    PopulationSizePropertyIndex = i;
                else if(populationProperty.Name.ToLower() == PopulationDominancePropertyName.ToLower())
                    PopulationDominancePropertyIndex = i;
                else if(populationProperty.Name.ToLower() == PopulationCapitalDistancePropertyName.ToLower())
                { PopulationCapitalDistancePropertyIndex = i;
                    // Capital distance is set by CalculateShortestPath and by splits, so its
                    // formulas are removed. Each turn it keeps the value copied from the previous
                    // state.
                    populationProperty.UpdateFunc = null;
                    populationProperty.MergeFunc = null;
                }
                else if(populationProperty.Name.ToLower() == PopulationSeaMigratePropertyName.ToLower())
                    PopulationSeaMigratePropertyIndex = i;
                else if(populationProperty.Name.ToLower() == PopulationIdentityAgePropertyName.ToLower())
                { var indexOfPopulationObjectInUpdatePopulationFormula = FormulaType.UpdatePopulationProperty.GetAttribute<FormulaParametersAttribute>().Parameters.ToList().IndexOf(FormulaParameter.Population);
                    var indexOfDominantPopulationObjectInMergeFormula = FormulaType.MergePopulationProperty.GetAttribute<FormulaParametersAttribute>().Parameters.ToList().IndexOf(FormulaParameter.Population);

                    PopulationIdentityAgePropertyIndex = i;
                    // Identity age goes up by one on each update and, on a merge, keeps the
                    // dominant population's value. For example, an age of 4 becomes 5 on the next
                    // turn.
                    populationProperty.UpdateFunc = x => x[indexOfPopulationObjectInUpdatePopulationFormula][PopulationIdentityAgePropertyIndex] + 1;
                    populationProperty.MergeFunc = x => x[indexOfDominantPopulationObjectInMergeFormula][PopulationIdentityAgePropertyIndex];
                }
            }

            // OrderBy is a stable sort, so properties with equal ComputeOrder keep their
            // configured order.
            PopulationPropertiesInOrder = PopulationProperties.OrderBy(x => x.ComputeOrder).ToArray();

            // Size and dominance are checked only after the loop, because either may sit at any
            // position.
            if(PopulationSizePropertyIndex == -1)
                throw new Exception("A population property called \n"+PopulationSizePropertyName+"\n must be provided.");
            if(PopulationDominancePropertyIndex == -1)
                throw new Exception("A population property called \n"+PopulationDominancePropertyName+"\n must be provided.");
        }

        #endregion

        #region Journey graph

        /// <summary>
        /// Assigning a root rebuilds JourneyNodesByPopulationId from the whole tree, root included.
        /// Dictionary.Add throws if two nodes share a population id.
        /// </summary>
        public JourneyNode JourneyRoot
        { get { return _journeyRoot; } 
            set
            { _journeyRoot = value;
                JourneyNodesByPopulationId.Clear();
                TraverseJourneyGraph(_journeyRoot, x =>
                { JourneyNodesByPopulationId.Add(x.PopulationId, x);
                });
            }
        }

        /// <summary>
        /// Depth-first, visiting each parent before its children.
        /// </summary>
        static void TraverseJourneyGraph(JourneyNode node, Action<JourneyNode> action)
        {
            action(node);
            foreach(var child in node.Children)
                TraverseJourneyGraph(child, action);
        }

        /// <summary>
        /// Hangs a new node under the parent population's node, or under the root when there is no
        /// parent. The chain from any node up to the root is therefore the cells a lineage passed
        /// through. The parent's id must still be in the dictionary.
        /// </summary>
        private void AddPopulationToJourneyGraph(Population population)
        {
            JourneyNode node;
            var parent = population.ParentId == null ? JourneyRoot : JourneyNodesByPopulationId[population.ParentId.Value];
            node = new JourneyNode
            {
                Parent = parent,
                PopulationId = population.Id,
                CellId = population.Cell.Id,
                DoesPopulationStillExistInMemory = true,
                Children = new List<JourneyNode>(),
            };
            parent.Children.Add(node);
            JourneyNodesByPopulationId[node.PopulationId] = node;
            population.JourneyNode = node;
        }

        /// <summary>
        /// Used when restoring populations from data. The node must already exist in a graph
        /// assigned through JourneyRoot, or the dictionary lookup throws KeyNotFoundException.
        /// </summary>
        private void LinkPopulationToJourneyGraph(Population population)
        {
            population.JourneyNode = JourneyNodesByPopulationId[population.Id];
        }

        /// <summary>
        /// Marks the node as no longer in memory and prunes upward: a node is removed only if it is
        /// dead and childless, and then its parent is tested. For example, with root, a dead A and
        /// B under A, recycling B removes B, then A, and stops at the root, which has no parent.
        /// </summary>
        private void RemovePopulationFromJourneyGraph(Population population)
        {
            population.JourneyNode.DoesPopulationStillExistInMemory = false;

            // Cascade deletion of empty nodes
            var node = population.JourneyNode;
            while(node.Parent != null && !node.DoesPopulationStillExistInMemory && node.Children.Count == 0)
            { node.Parent.Children.Remove(node);
                JourneyNodesByPopulationId.Remove(node.PopulationId);
                var nextNode = node.Parent;
                // Clearing Parent detaches the removed node from the tree.
                node.Parent = null;
                node = nextNode;
            }
        }

        /// <summary>
        /// Follows parent links up to the root. The list starts with the population's current cell
        /// and ends with the cell of its earliest ancestor still in the graph.
        /// </summary>
        public List<Cell> GetPopulationJourney(Population population)
        { var node = population.JourneyNode;
            var result = new List<Cell>();
            while(node != JourneyRoot)
            { result.Add(CellsById[node.CellId]);
                node = node.Parent;
            }
            return result;
        }

        #endregion

        #region QA QC

        #region Journey graph


        /// <summary>
        /// Recursively counts nodes whose population still exists. The root adds nothing because
        /// its flag is false.
        /// </summary>
        private int CountPopulationsInJourneysGraphInMemory(JourneyNode node = null)
        {
            node = node ?? JourneyRoot;
            return node.Children.Sum(CountPopulationsInJourneysGraphInMemory) + (node.DoesPopulationStillExistInMemory ? 1 : 0);
        }

        /// <summary>
        /// Checks the pruning rule kept by RemovePopulationFromJourneyGraph: apart from the root,
        /// no node may be both dead and childless.
        /// </summary>
        private void AssertNoRedundantNodesInJourneyGraph(JourneyNode node = null)
        {
            if(node == null)
            {
                JourneyRoot.Children.ForEach(AssertNoRedundantNodesInJourneyGraph);
                return;
            }


            if(!node.DoesPopulationStillExistInMemory && node.Children.Count == 0 && node != JourneyRoot)
                throw new Exception("Invalid journey graph detected");

            node.Children.ForEach(AssertNoRedundantNodesInJourneyGraph);
        }

        /// <summary>
        /// Three counts of living populations must agree: nodes in the tree, nodes in the
        /// dictionary, and populations not in the recycle bin.
        /// </summary>
        private void AssertJourneyGraphReconciles()
        {
            int countInGraph = CountPopulationsInJourneysGraphInMemory();
            int countInDictionary = JourneyNodesByPopulationId.Values.Count(x => x.DoesPopulationStillExistInMemory);
            int countInMemory = Populations.Count(x => !x.IsInRecycleBin);
            if(countInGraph != countInMemory || countInGraph != countInDictionary)
                throw new Exception("Journey graph not reconciling");
        }

        #endregion

        #endregion
        #region Vertices

        /// <summary>
        /// Builds cells in two passes, because adjacency references need every cell to exist first;
        /// _tempCellReference on each configuration node carries the cell between passes. Duplicate
        /// cell ids make the final ToDictionary throw.
        /// </summary>
        public void LoadCellsFromConfiguration(SimulationConfiguration configuration)
        { Cells.Capacity = configuration.CellGraph.Count;
            // First - let's create all the cells...
            foreach (var cellNode in configuration.CellGraph)
            { var cell = new Cell (
                    TurnCounter,
                    CellPropertiesCount,
                    PopulationPropertiesCount,
                    CellTerrainPropertyIndex,
                    CellShorePropertyIndex)
                { Index = Cells.Count,
                    Id = cellNode.Id,
                    Position = cellNode.Position,
                    Vertices = cellNode.Vertices?.ToList(),
                };
                Cells.Add(cell);
                // Copies the configured starting values. Initial formulas run later in
                // InitializeCellProperties can overwrite them.
                Array.Copy(cellNode.Properties, cell.CurrentState.Properties, CellPropertiesCount);
                cellNode._tempCellReference = cell;
            }

            // Second - have all the cells point to each other...
            foreach (var node in configuration.CellGraph)
            { node._tempCellReference.AdjacentCells = new Models.Cell[node.AdjacentCells.Count];
                for(int j = 0; j < node._tempCellReference.AdjacentCells.Length; j++)
                    node._tempCellReference.AdjacentCells[j] = node.AdjacentCells[j]._tempCellReference;
            }

            // Third - determine if a vertex is land-locked...
            float averageDistanceBetweenVertices = Cells.Average(x => Point3d.EuclideanDistance(x.Position, x.AdjacentCells[0].Position));
            if(averageDistanceBetweenVertices > 0)
                SpatialScaleFactor = 1f/averageDistanceBetweenVertices;
            else
                SpatialScaleFactor = 1;
            // Terrain 1 means land and 0 means ocean throughout. Only land cells get IsLandLocked
            // and a shore value, which counts ocean neighbours: a land cell with two ocean
            // neighbours gets shore 2 and is not land-locked.
            foreach(var cell in Cells.Where(x => x.CurrentState.PropertyTerrain == 1))
            {
                var numberOfOceanCells = cell.AdjacentCells.Count(x => x.CurrentState.PropertyTerrain == 0);
                cell.IsLandLocked = numberOfOceanCells == 0;
                if(CellShorePropertyIndex > -1)
                    cell.CurrentState.PropertyShore = numberOfOceanCells;
            }

            // Fourth - the shore values were computed above, so the shore property needs no formulas...
            if(CellShorePropertyIndex > -1)
            { CellProperties[CellShorePropertyIndex].InitialFunc = null;
                CellProperties[CellShorePropertyIndex].UpdateFunc = null;
            }

            // Let's set up a lookup dictionary for faster retrieval later...
            CellsById = Cells.ToDictionary(x => x.Id, x => x);
        }

        /// <summary>
        /// Runs each initial formula once per cell, in property order, against the cell's own
        /// array, so a formula can read values set by earlier ones. Then records this turn as the
        /// last update so the next turn copies the values forward.
        /// </summary>
        public void InitializeCellProperties()
        { // Handle initial fields - ones that change too...
            var propertiesWithInitializationFormulae = CellProperties.Where(x => x.InitialFunc != null).ToList();
            foreach(var hex in Cells)
            { var formulaParameters = new[] {hex.CurrentState.Properties};
                for(int i = 0; i < CellProperties.Length; i++)
                    if(CellProperties[i].InitialFunc != null)
                        hex.CurrentState.Properties[i] = CellProperties[i].InitialFunc(formulaParameters);
            }

            _lastTurnACellPropertyWasUpdated = TurnCounter.CurrentTurn;
        }

        #endregion

        #region Identities

        /// <summary>
        /// Counts greedy steps from src to dst: three steps give 3, and src equal to dst gives 0.
        /// With identityHint it stops at the first cell on the way that holds a population of that
        /// identity and adds that population's capital distance. For example, two steps to a
        /// population at distance 3 give 5.
        /// </summary>
        public int CalculateShortestPath(Models.Cell src, Models.Cell dst, Identity identityHint = null)
        {
            // Greedy walk: always step to the adjacent cell that is closest to the destination...
            int distance = 0;
            var current = src;
            while(current != dst)
            {
                var currentMinimumDistance = float.MaxValue;
                Models.Cell currentClosestCell = null;
                foreach(var cell in current.AdjacentCells)
                {
                    var tmpDistance = Point3d.EuclideanDistance(cell.Position, dst.Position);
                    if(tmpDistance < currentMinimumDistance)
                    {
                        currentMinimumDistance = tmpDistance;
                        currentClosestCell = cell;
                    }
                }
                current = currentClosestCell;
                distance++;
                if(identityHint != null)
                    foreach(var population in current.CurrentState.Populations)
                        if (population.CurrentState.Identity == identityHint)
                            return (int)population.CurrentState.CapitalDistanceProperty + distance;
            }
            return distance;
        }

        /// <summary>
        /// Reuses a recycled identity when one is available, but the id is always new, one above
        /// MaximumIdentityId (for example 7 becomes 8). A null capital is filled in by the first
        /// CreatePopulation for this identity.
        /// </summary>
        public Identity CreateIdentity(Models.Cell capitalCell = null, Identity parent = null)
        { var identity = GetRecycledIdentity();
            if (identity == null)
            { identity = new Identity(TurnCounter, PopulationPropertiesCount);
                Identities.Add(identity);
            }
            identity.Id = MaximumIdentityId += 1;
            if (parent != null)
                identity.ParentId = parent.Id;
            identity.StartTurn = TurnCounter.CurrentTurn;
            identity.CurrentState.HasStarted = true;
            identity.CurrentState.HasEnded = false;
            identity.Color = ColorExtensions.GetRandomColor();
            identity.CapitalCell = capitalCell;
            return identity;
        }

        /// <summary>
        /// Restores an identity from saved values without using the recycle stack.
        /// MaximumIdentityId is raised so later identities get ids above every loaded one.
        /// capitalCellId must exist in CellsById.
        /// </summary>
        public Identity CreateIdentityFromData(int id, int capitalCellId, int parentId, int[] journeyCellIds, int startTurn, int? endTurn, Color color)
        { var identity = new Identity(TurnCounter, PopulationPropertiesCount)
            { Id = id,
                ParentId = parentId,
                StartTurn = startTurn,
                EndTurn = endTurn,
                Color = color,
                CapitalCell = CellsById[capitalCellId],
            };
            identity.CurrentState.HasStarted = true;
            identity.CurrentState.HasEnded = false;
            if (id > MaximumIdentityId)
                MaximumIdentityId = id;
            Identities.Add(identity);
            return identity;
        }

        /// <summary>
        /// The identity stays in Identities after ending. CopyIdentityStates recycles it once
        /// HasEndedBeforeICanRemember holds.
        /// </summary>
        public void EndIdentity(Identity identity)
        { identity.EndTurn = TurnCounter.CurrentTurn;
            identity.CurrentState.HasEnded = true;
        }

        /// <summary>
        /// Reset runs before the push, and GetRecycledIdentity clears IsInRecycleBin again when the
        /// identity is reused.
        /// </summary>
        public void RecycleIdentity(Identity identity)
        { identity.Reset();
            RecyclableIdentities.Push(identity);
            identity.IsInRecycleBin = true;
        }

        /// <summary>
        /// Returns null when the stack is empty, which tells the caller to allocate.
        /// </summary>
        public Identity GetRecycledIdentity()
        {
            if(!RecyclableIdentities.Any())
                return null;

            var identity = RecyclableIdentities.Pop();
            identity.IsInRecycleBin = false;
            return identity;
        }

        /// <summary>
        /// Gives every identity a new random colour, recycled ones included.
        /// </summary>
        public void JumbleIdentityColors()
        {
            foreach(var identity in Identities)
                identity.Color = ColorExtensions.GetRandomColor();
        }

        #endregion
        #region Populations

        /// <summary>
        /// Reuses a recycled population when one is available; otherwise allocates one with the
        /// special property indexes and appends it, with Index equal to its list position. Every
        /// population gets a new id and a journey node under its parent's node, so the parent must
        /// still be in the journey graph.
        /// </summary>
        public Population CreatePopulation(Models.Cell cell, Identity identity, Population parent = null, bool setDefaultProperties = false)
        { var population = GetRecycledPopulation();
            if (population == null)
            { population = new Population(
                    TurnCounter,
                    PopulationPropertiesCount,
                    PopulationSizePropertyIndex,
                    PopulationDominancePropertyIndex,
                    PopulationCapitalDistancePropertyIndex,
                    PopulationSeaMigratePropertyIndex,
                    PopulationIdentityAgePropertyIndex);
                population.Index = Populations.Count;
                Populations.Add(population);
            }
            population.Id = LastPopulationId += 1;
            population.StartTurn = TurnCounter.CurrentTurn;
            population.EndTurn = null;
            population.CurrentState.HasStarted = true;
            population.CurrentState.HasEnded = false;
            population.Cell = cell;
            population.CurrentState.Identity = identity;
            population.ParentId = parent == null ? (int?)null : parent.Id;
            if (identity != null)
                identity.CurrentState.Populations.Add(population);
            if(cell != null)
                cell.CurrentState.Populations.Add(population);
            // The cell joins the populated-cell set and list only the first time it is populated.
            if (!CellsWhichHaveEverBeenPopulatedHashSet.Contains (cell))
            { CellsWhichHaveEverBeenPopulatedHashSet.Add (cell);
              CellsWhichHaveEverBeenPopulatedList.Add (cell);
            }
            // The first population of an identity that has no capital makes its cell the capital.
            if (identity != null && identity.CapitalCell == null)
                identity.CapitalCell = cell;
            // Without this flag the caller fills the properties, as PerformMigrations does by
            // copying the source population's values.
            if (setDefaultProperties)
                Array.Copy(
                    Configuration.PopulationProperties.Select(
                    x => x.InitialValue).ToArray(),
                    population.CurrentState.Properties,
                    Configuration.PopulationProperties.Count);
            AddPopulationToJourneyGraph(population);
            return population;
        }

        /// <summary>
        /// Restores a saved population. It always allocates a new object, and the cell and identity
        /// must already exist; First throws InvalidOperationException when no identity matches. It
        /// links to an existing journey node instead of adding one.
        /// </summary>
        public Population CreatePopulationFromData(int id, int cellId, int identityId, int startTurn, int?endTurn, int stackPosition, int? parentId)
        {
            var cell = CellsById[cellId];
            var identity = Identities.First(x => x.Id == identityId);
            var population = new Population(
                    TurnCounter,
                    PopulationPropertiesCount,
                    PopulationSizePropertyIndex,
                    PopulationDominancePropertyIndex,
                    PopulationCapitalDistancePropertyIndex,
                    PopulationSeaMigratePropertyIndex,
                    PopulationIdentityAgePropertyIndex)
            {
                Id = id,
                Cell = cell,
                StartTurn = startTurn,
                EndTurn = endTurn,
                Index = Populations.Count,
                ParentId = parentId,
            };
            population.CurrentState.HasStarted = true;
            population.CurrentState.HasEnded = false;
            population.CurrentState.Identity = identity;
            population.CurrentState.StackPosition = stackPosition;
            identity.CurrentState.Populations.Add(population);
            cell.CurrentState.Populations.Add(population);
            if (id > LastPopulationId)
                LastPopulationId = id;
            if (!CellsWhichHaveEverBeenPopulatedHashSet.Contains (cell))
            { CellsWhichHaveEverBeenPopulatedHashSet.Add (cell);
              CellsWhichHaveEverBeenPopulatedList.Add (cell);
            }
            Populations.Add(population);
            LinkPopulationToJourneyGraph (population);
            return population;
        }

        /// <summary>
        /// Ends the population, detaches it from its cell and identity, and marks both for
        /// aggregate recalculation. An identity left with no populations ends as well. The
        /// population stays in Populations until CopyAndUpdatePopulationStates recycles it.
        /// </summary>
        public void EndPopulation(Population population)
        { population.CurrentState.HasEnded = true;
            population.EndTurn = TurnCounter.CurrentTurn;
            var cell = population.Cell.CurrentState;
            cell.Populations.Remove(population);
            cell.IsAggregatesDirty = true;
            var identity = population.CurrentState.Identity.CurrentState;
            identity.Populations.Remove(population);
            identity.IsAggregatesDirty = true;
            if (identity.Populations.Count == 0)
                EndIdentity(population.CurrentState.Identity);
        }

        /// <summary>
        /// Returns null when the stack is empty, which tells CreatePopulation to allocate.
        /// </summary>
        public Population GetRecycledPopulation()
        {
            if(!RecyclablePopulations.Any())
                return null;

            var population = RecyclablePopulations.Pop();
            population.IsInRecycleBin = false;
            return population;
        }

        /// <summary>
        /// RemovePopulationFromJourneyGraph reads population.JourneyNode, so it runs before Reset.
        /// </summary>
        public void RecyclePopulation(Population population)
        {
            RemovePopulationFromJourneyGraph(population);
            population.Reset();
            RecyclablePopulations.Push(population);
            population.IsInRecycleBin = true;
        }

        #endregion
        #region Simulation process

        /// <summary>
        /// States are copied forward first, so every later step writes only the current turn.
        /// Aggregates are computed before migration so the formulas see this turn's totals. Joins
        /// follow migrations so arrivals can merge, and aggregates are recomputed after joins and
        /// splits change membership. Each step's duration is logged, and the second aggregate
        /// passes add to the first.
        /// </summary>
        public void TakeTurn()
        { var begin = DateTime.Now;
            StartTurn();

            var stepBegin = DateTime.Now;
            CopyAndUpdateCellStates();
            _currentTurnLog.CellCopiesTime = DateTime.Now.Subtract(stepBegin);

            stepBegin = DateTime.Now;
            CopyIdentityStates();
            _currentTurnLog.IdentityCopiesTime = DateTime.Now.Subtract(stepBegin);

            stepBegin = DateTime.Now;
            CopyAndUpdatePopulationStates();
            _currentTurnLog.PopulationCopiesTime = DateTime.Now.Subtract(stepBegin);

            stepBegin = DateTime.Now;
            UpdateCellAggregates();
            _currentTurnLog.UpdateCellAggregatesTime = DateTime.Now.Subtract(stepBegin);

            stepBegin = DateTime.Now;
            UpdateIdentityAggregates();
            _currentTurnLog.UpdateIdentityAggregatesTime = DateTime.Now.Subtract(stepBegin);

            stepBegin = DateTime.Now;
            CalculateMigrationPotentials();
            _currentTurnLog.MigrationCalculationsTime = DateTime.Now.Subtract(stepBegin);

            stepBegin = DateTime.Now;
            PerformMigrations();
            _currentTurnLog.MigrationsTime = DateTime.Now.Subtract(stepBegin);

            stepBegin = DateTime.Now;
            PerformJoins();
            _currentTurnLog.JoinsTime = DateTime.Now.Subtract(stepBegin);

            stepBegin = DateTime.Now;
            PerformSplits();
            _currentTurnLog.SplitsTime = DateTime.Now.Subtract(stepBegin);

            stepBegin = DateTime.Now;
            ReorderPopulationsInEachCell();
            _currentTurnLog.ReorderPopulationsTime = DateTime.Now.Subtract(stepBegin);

            stepBegin = DateTime.Now;
            UpdateCellAggregates();
            _currentTurnLog.UpdateCellAggregatesTime += DateTime.Now.Subtract(stepBegin);

            stepBegin = DateTime.Now;
            UpdateIdentityAggregates();
            _currentTurnLog.UpdateIdentityAggregatesTime += DateTime.Now.Subtract(stepBegin);

            _currentTurnLog.TotalTime = DateTime.Now.Subtract(begin);

            EndTurn();
        }

        /// <summary>
        /// Creates this turn's log. When the counter is not at its latest remembered turn, the
        /// remembered future is discarded before advancing, so the new turn replaces it.
        /// </summary>
        public void StartTurn()
        {
            _currentTurnLog = new SimulationTurnLog
            {
                StartTime = DateTime.Now,
            };

            if (!TurnCounter.IsAtLatestRememberedTurn)
            { ForgetFuture();
                TurnCounter.ForgetFuture();
            }
            TurnCounter.GoNext();

            ResetBreakpoints();
        }

        /// <summary>
        /// Runs the action and passes its measured duration to the setter.
        /// </summary>
        private void TimeAction(Action<TimeSpan> timeSpanSetter, Action action)
        {
            var begin = DateTime.Now;
            action();
            timeSpanSetter(DateTime.Now.Subtract(begin));
        }

        /// <summary>
        /// Carries cell state into the current turn. Population lists and aggregates of populated
        /// cells are copied every turn; properties are copied and updated only when needed.
        /// </summary>
        public void CopyAndUpdateCellStates()
        {
            // Copy population lists...
            foreach (var hex in CellsWhichHaveEverBeenPopulatedList)
            { hex.CurrentState.Populations.CloneFrom(hex.PreviousState.Populations);
                hex.PreviousState.PopulationAverages.CopyTo(hex.CurrentState.PopulationAverages,0);
                hex.PreviousState.PopulationTotals.CopyTo(hex.CurrentState.PopulationTotals,0);
            }

            // Copying is skipped when the last property update is older than every remembered
            // turn. For example, it is skipped if the last update was at turn 7 and turn 10 is the
            // oldest remembered.
            bool needToCopy = _lastTurnACellPropertyWasUpdated >= TurnCounter.OldestRememberedTurn;
            // A property updates on turns that are multiples of its interval: an interval of 5
            // updates on turns 5, 10 and 15. An interval of 0 or no update formula means it never
            // updates.
            var propertyIndexesToBeCopiedAndUpdated = CellProperties.Select((x,i) =>
                x.UpdateTurnsInterval > 0 && x.UpdateFunc != null && TurnCounter.CurrentTurn % x.UpdateTurnsInterval == 0 ? i : -1).Where(x => x > -1).ToArray();
            bool needToUpdate = propertyIndexesToBeCopiedAndUpdated.Any();
            if(needToCopy || needToUpdate)
            { foreach(var hex in Cells)
                { var previousState = hex.PreviousState;
                    var state = hex.CurrentState;
                    if(needToCopy)
                        // Copy cell properties across in one line
                        Array.Copy(previousState.Properties,state.Properties,CellPropertiesCount);

                    if(needToUpdate)
                        foreach(var i in propertyIndexesToBeCopiedAndUpdated)
                        { _updateCellPropertyFuncParameters[0] = state.Properties;
                            state.Properties[i] = CellProperties[i].UpdateFunc(_updateCellPropertyFuncParameters);
                        }
                    if (needToUpdate)
                        _lastTurnACellPropertyWasUpdated = TurnCounter.CurrentTurn;
                }
                _currentTurnLog.CellCopiesCount = Cells.Count;
            }
            if (needToUpdate)
                _currentTurnLog.AnyCellPropertiesUpdated = true;
        }

        /// <summary>
        /// Checks that no populated cell lists a population that is not alive now.
        /// </summary>
        public void AssertNoCellsHaveZombiePopulations()
        {
            foreach(var cell in CellsWhichHaveEverBeenPopulatedList)
                if(cell.CurrentState.Populations.Any(x => !x.CurrentState.IsAliveNow))
                    throw new Exception("wtf");
        }

        /// <summary>
        /// Checks that every recycled population has left all cell lists.
        /// </summary>
        public void AssertNoCellsHaveRecycledPopulations()
        {
            foreach(var cell in CellsWhichHaveEverBeenPopulatedList)
                if(cell.CurrentState.Populations.Any(x => x.IsInRecycleBin))
                    throw new Exception("Recycled population in hex");
        }

        /// <summary>
        /// Checks all populations, or only the one given, for a population that counts itself alive
        /// although its end turn has passed.
        /// </summary>
        public void AssertNoPopulationsAreMisunderstandingAliveness(Population population = null)
        { foreach(var pop in population == null ? Populations : new List<Population> { population})
            { if(pop.CurrentState.IsAliveNow && pop.EndTurn.HasValue && pop.EndTurn.Value <= TurnCounter.CurrentTurn)
                    throw new Exception("Population thinks it's alive but actually dead");
                if(pop.CurrentState.IsAliveNow && pop.EndTurn.HasValue && pop.EndTurn.Value <= TurnCounter.CurrentTurn)
                    throw new Exception("Population thinks it's alive but actually dead");
            }
        }

        /// <summary>
        /// Copies identity states forward, skipping recycled identities. An identity that ended
        /// before the remembered turns is recycled instead of copied.
        /// </summary>
        public void CopyIdentityStates()
        {
            // Copy identity states, and recycle identities that ended long ago...
            foreach (var identity in Identities)
            { if (identity.IsInRecycleBin)
                    continue;

                if (identity.HasEndedBeforeICanRemember)
                    RecycleIdentity(identity);
                else
                { var previousState = identity.PreviousState;
                    var state = identity.CurrentState;
                    state.HasStarted = previousState.HasStarted;
                    state.HasEnded = previousState.HasEnded;
                    state.Populations.Clear();
                    state.Populations.UnionWith(previousState.Populations);
                }
            }
            _currentTurnLog.IdentityCopiesCount = Identities.Count;
        }

        /// <summary>
        /// For each population not in the recycle bin, recycles it if it ended before the
        /// remembered turns. Otherwise it copies its state forward and, if it is alive, runs the
        /// update formulas and records any breakpoints.
        /// </summary>
        public void CopyAndUpdatePopulationStates()
        {
            var infinityCheckList = new List<int>();
            var outOfRangeCheckList = new List<int>();

            // Copy population states, recycle populations that have died too long ago, and update properties for living populations
            foreach (var population in Populations)
            {
                if (population.IsInRecycleBin)
                    continue;

                if (population.HasEndedBeforeICanRemember)
                    RecyclePopulation(population);
                else
                { var state = population.CurrentState;
                    var previousState = population.PreviousState;

                    // Copy some properties (including counters)...
                    state.Identity = previousState.Identity;
                    state.HasStarted = previousState.HasStarted;
                    state.HasEnded = previousState.HasEnded;
                    Array.Copy(previousState.Properties, state.Properties, PopulationPropertiesCount);

                    // Update some properties (non-counters)...
                    if (state.IsAliveNow)
                    { var mainIdentity = population.CurrentState.Identity.PreviousState;
                        var mainCell = population.Cell.PreviousState;
                        _updatePopulationPropertiesFuncParameters[0] = state.Properties;
                        _updatePopulationPropertiesFuncParameters[1] = mainIdentity.PopulationTotals;
                        _updatePopulationPropertiesFuncParameters[2] = mainIdentity.PopulationAverages;
                        _updatePopulationPropertiesFuncParameters[3] = mainCell.Properties;
                        _updatePopulationPropertiesFuncParameters[4] = mainCell.PopulationTotals;
                        _updatePopulationPropertiesFuncParameters[5] = mainCell.PopulationAverages;

                        infinityCheckList.Clear();
                        outOfRangeCheckList.Clear();
                        // Properties update in ComputeOrder into the same array, so later formulas
                        // see earlier results. A property with no formula keeps its previous
                        // value.
                        foreach(var populationProperty in PopulationPropertiesInOrder)
                        { var propertyValue = state.Properties[populationProperty.Index] = populationProperty.UpdateFunc != null ? populationProperty.UpdateFunc(_updatePopulationPropertiesFuncParameters) : previousState.Properties[populationProperty.Index];
                            if (DoBreakpointOnInfinities && IsValueInfinity(propertyValue))
                                infinityCheckList.Add(populationProperty.Index);
                            if (DoBreakpointOnOutOfRange && IsValueOutOfRange(populationProperty,propertyValue))
                                outOfRangeCheckList.Add(populationProperty.Index);
                        }

                        // Size is rounded before the survival test. Math.Round rounds halves to
                        // even, so 0.5 becomes 0 and ends the population, while 1.5 becomes 2.
                        state.SizeProperty = (float)Math.Round(state.SizeProperty);
                        if(state.SizeProperty < 1)
                            EndPopulation(population);
                        else
                        {
                            // Breakpoints are recorded only for populations that survive the
                            // update.
                            if (infinityCheckList.Count > 0)
                                foreach (var propertyIndex in infinityCheckList)
                                    OnPopulationPropertyInfinity(population, propertyIndex);
                            if (outOfRangeCheckList.Count > 0)
                                foreach (var propertyIndex in outOfRangeCheckList)
                                    OnPopulationPropertyOutOfRange(population, propertyIndex);
                            if(DoBreakpointOnConditionMet && IsConditionMet(population))
                                OnPopulationConditionMet(population);
                        }
                    }
                }
            }

            _currentTurnLog.PopulationCopiesCount = Populations.Count;
        }
        /// <summary>
        /// For each population in a populated cell, scores every neighbour, plus an optional random
        /// sea route, with MigratePotentialFunc. It keeps the best positive score and sizes the
        /// move with MigratePercentageFunc. Slots 0 to 2 hold the population and its identity's
        /// totals and averages, slots 3 to 5 the source cell, and slots 6 to 8 the target cell.
        /// </summary>
        public void CalculateMigrationPotentials()
        {
            // Slot 9 always points at the shared special-parameter array. Only IsSameIdentity and
            // IsSeaMigration are written here: the first is 1 when the target already holds this
            // identity, the second is 1 for a sea route.
            _migratePotentialFuncParameters[9] = _migratePotentialSpecialParameters;
            foreach (var hex in CellsWhichHaveEverBeenPopulatedList)
            {
                var hexState = hex.CurrentState;
                // The potential and percentage arrays share slots 0 to 5, so both are filled
                // together.
                _migratePotentialFuncParameters[3] = _migratePercentageFuncParameters[3] = hexState.Properties;
                _migratePotentialFuncParameters[4] = _migratePercentageFuncParameters[4] = hexState.PopulationTotals;
                _migratePotentialFuncParameters[5] = _migratePercentageFuncParameters[5] = hexState.PopulationAverages;

                foreach (var sourcePopulation in hex.CurrentState.Populations)
                {
                    var sourceState = sourcePopulation.CurrentState;
                    sourceState.BestMigrationInfo = null;
                    sourceState.IsMigrationPossible = false;
                    _migratePotentialFuncParameters[0] = _migratePercentageFuncParameters[0] = sourceState.Properties;
                    var mainIdentity = sourcePopulation.CurrentState.Identity;
                    var identityState = mainIdentity.CurrentState;
                    _migratePotentialFuncParameters[1] = _migratePercentageFuncParameters[1] = identityState.PopulationTotals;
                    _migratePotentialFuncParameters[2] = _migratePercentageFuncParameters[2] = identityState.PopulationAverages;
                    float bestMigrationPotential = 0;
                    Population.State.MigrationInfo bestMigrationInfo = null;
                    int migrationInfoIndexMax = hex.AdjacentCells.Length;
                    // Sea migration needs the seamigrate property, a cell that is not land-locked,
                    // and a seamigrate value of at least 2. Its entry takes the extra last slot.
                    bool doSeaMigration = PopulationSeaMigratePropertyIndex > -1 && !hex.IsLandLocked && sourcePopulation.CurrentState.SeaMigrateProperty >= 2;
                    int seaMigrationIndex = -1;
                    if (doSeaMigration)
                    { seaMigrationIndex = migrationInfoIndexMax;
                        migrationInfoIndexMax += 1;
                    }

                    // MigrationInfos entries are reused across turns and resized to one per
                    // neighbour plus the sea slot. For example, six neighbours with sea migration
                    // give seven entries.
                    if (sourceState.MigrationInfos.Count < migrationInfoIndexMax)
                    {
                        for (int d = sourceState.MigrationInfos.Count; d < migrationInfoIndexMax; d++)
                            sourceState.MigrationInfos.Add(new Population.State.MigrationInfo());
                    }
                    else if(sourceState.MigrationInfos.Count > migrationInfoIndexMax)
                    {
                        while(sourceState.MigrationInfos.Count > migrationInfoIndexMax)
                            sourceState.MigrationInfos.Remove(sourceState.MigrationInfos[sourceState.MigrationInfos.Count-1]);
                    }

                    for (int d = 0; d < migrationInfoIndexMax; d++)
                    {
                        var migrationInfo = sourceState.MigrationInfos[d];
                        if (d != seaMigrationIndex)
                        {
                            migrationInfo.Cell = hex.AdjacentCells[d];
                            migrationInfo.IsSeaMigration = false;
                        }
                        else
                        {
                            migrationInfo.Cell = MakeRandomSeaMigration(sourcePopulation);
                            migrationInfo.IsSeaMigration = true;
                        }

                        migrationInfo.Potential = 0;
                        migrationInfo.Amount = 0;
                        migrationInfo.IsBestMigration = false;
                        migrationInfo.HasSameIdentityAlready = false;
                        // A null cell (a sea route with no ocean neighbour) and an ocean target
                        // both keep potential 0, so they can never be chosen.
                        if (migrationInfo.Cell != null)
                        {
                            var hasTerrain = migrationInfo.Cell.CurrentState.PropertyTerrain != 0;

                            if (hasTerrain)
                            {
                                var targetPopulations = migrationInfo.Cell.CurrentState.Populations;
                                for (int i = 0; i < targetPopulations.Count; i++)
                                {
                                    if (targetPopulations[i].CurrentState.Identity == sourcePopulation.CurrentState.Identity)
                                    {
                                        migrationInfo.HasSameIdentityAlready = true;
                                        break;
                                    }
                                }

                                _migratePotentialSpecialParameters[(int)SpecialParameterIndex.IsSameIdentity] = migrationInfo.HasSameIdentityAlready ? 1f : 0f;
                                _migratePotentialSpecialParameters[(int)SpecialParameterIndex.IsSeaMigration] = migrationInfo.IsSeaMigration ? 1f : 0f;

                                var targetState = migrationInfo.Cell.CurrentState;
                                _migratePotentialFuncParameters[6] = targetState.Properties;
                                _migratePotentialFuncParameters[7] = targetState.PopulationTotals;
                                _migratePotentialFuncParameters[8] = targetState.PopulationAverages;
                                migrationInfo.Potential = MigratePotentialFunc(_migratePotentialFuncParameters);
                                // The comparison is strict and starts from 0, so only positive
                                // potentials count and ties keep the earlier entry. For example,
                                // scores of 0.2, 0.5 and 0.5 pick the second.
                                if (migrationInfo.Potential > bestMigrationPotential)
                                {
                                    bestMigrationPotential = migrationInfo.Potential;
                                    bestMigrationInfo = migrationInfo;
                                }
                            }
                        }
                    }

                    if (bestMigrationInfo != null)
                        bestMigrationInfo.IsBestMigration = true;

                    // A positive best potential means bestMigrationInfo was set in the loop above.
                    if (bestMigrationPotential > 0)
                    {
                        var targetState = bestMigrationInfo.Cell.CurrentState;
                        _migratePercentageFuncParameters[6] = targetState.Properties;
                        _migratePercentageFuncParameters[7] = targetState.PopulationTotals;
                        _migratePercentageFuncParameters[8] = targetState.PopulationAverages;
                        var percentage = MigratePercentageFunc(_migratePercentageFuncParameters).WithinRange();
                        // The amount is size times percentage, rounded: a size of 100 at 0.25
                        // moves 25. A result under 1 leaves migration off for this population this
                        // turn.
                        bestMigrationInfo.Amount = (int)Math.Round(sourcePopulation.CurrentState.SizeProperty * percentage);
                        if (bestMigrationInfo.Amount >= 1)
                        {
                            sourceState.IsMigrationPossible = true;
                            sourceState.BestMigrationInfo = bestMigrationInfo;
                        }
                    }
                }
                _currentTurnLog.MigrationCalculationsCount += hex.CurrentState.Populations.Count;
            }
        }

        /// <summary>
        /// Picks a random starting direction, steps onto the first ocean neighbour from there, then
        /// takes random steps, at most one fewer than the seamigrate value, stopping early on land.
        /// For example, seamigrate 4 gives the ocean step plus up to three more. Returns null when
        /// there is no ocean neighbour, and the walk may end at sea, which the caller scores 0.
        /// </summary>
        public Cell MakeRandomSeaMigration(Population population)
        {
            // Get a random direction for irregular migration...
            var cell = population.Cell;
            int numberOfNeighbours = population.Cell.AdjacentCells.Length;
            // Searching from a random offset, wrapped with modulo, spreads the choice over all
            // ocean neighbours. With 6 neighbours and offset 4 the order is 4, 5, 0, 1, 2, 3.
            int offset = _seaMigrationRandom.Next(numberOfNeighbours);

            // Find an ocean neighbour to take us off land - otherwise we cannot sea migrate here...
            int i;
            for(i = 0; i < numberOfNeighbours; i++)
            { var index = (i + offset) % numberOfNeighbours;
                if(population.Cell.AdjacentCells[index].CurrentState.PropertyTerrain == 0)
                { cell = population.Cell.AdjacentCells[index];
                    break;
                }
            }
            // i reaches the neighbour count only when the loop found no ocean cell.
            if(i == numberOfNeighbours)
                return null;

            // Now walk randomly (never straight back to the origin cell) until we reach land
            // or have walked enough steps to end the migration.
            for (int count = 1; count < population.CurrentState.SeaMigrateProperty; count++)
            { var x = _seaMigrationRandom.Next(cell.AdjacentCells.Length);
                // Moving to the next index skips the origin. If index 2 is the origin, index 3 is
                // taken instead, wrapping to 0 past the last neighbour.
                if (cell.AdjacentCells[x] == population.Cell)
                    x = (x + 1) % cell.AdjacentCells.Length;
                cell = cell.AdjacentCells[x];
                if(cell.CurrentState.PropertyTerrain == 1)
                    return cell; // End migration on land - sea migration gratification!
            }
            return cell;
        }

        public void PerformMigrations()
        { // To avoid infinite loops caused by populations multiplying as they migrate, let's use a ToList()...
            foreach (var population in Populations.ToList())
            { var state = population.CurrentState;
                // Only populations given a best migration in CalculateMigrationPotentials move,
                // and each moves at most once per turn.
                if (!state.IsAliveNow || !state.IsMigrationPossible)
                    continue;

                var bestMigrationInfo = state.BestMigrationInfo;
                if (bestMigrationInfo == null)
                    continue;

                // The new population copies all of the source's properties, then takes the
                // migrating amount as its size. A source of 100 sending 25 keeps 75.
                var newPopulation = CreatePopulation(bestMigrationInfo.Cell, population.CurrentState.Identity, population);
                Array.Copy(population.CurrentState.Properties, newPopulation.CurrentState.Properties, PopulationPropertiesCount);
                population.CurrentState.SizeProperty -= bestMigrationInfo.Amount;
                newPopulation.CurrentState.SizeProperty = bestMigrationInfo.Amount;
                // The newcomer's capital distance is recalculated, with its identity as the hint.
                if (newPopulation.CurrentState.HasCapitalDistanceProperty)
                    newPopulation.CurrentState.CapitalDistanceProperty = CalculateShortestPath(newPopulation.Cell, newPopulation.CurrentState.Identity.CapitalCell, newPopulation.CurrentState.Identity);

                // A source left below 1 ends. Otherwise its identity and cell are marked for
                // aggregate recalculation.
                if (population.CurrentState.SizeProperty >= 1) 
                { population.CurrentState.Identity.CurrentState.IsAggregatesDirty = true;
                    population.Cell.CurrentState.IsAggregatesDirty = true;
                } else
                    EndPopulation(population);

                // The newcomer merges with a population of its identity already in the target
                // cell, if there is one.
                CheckForPopulationsOfSameIdentityAndMerge(newPopulation);
                _currentTurnLog.MigrationsCount++;
            }
        }

        /// <summary>
        /// Joins the given population with the first other population of the same identity in its
        /// cell. The higher dominance wins and ties go to the population already there. Returns
        /// right after the join, because the join removes a population from the list being looped
        /// over.
        /// </summary>
        private void CheckForPopulationsOfSameIdentityAndMerge(Population newPopulation)
        { foreach (var otherPopulation in newPopulation.Cell.CurrentState.Populations)
          { if (otherPopulation == newPopulation || otherPopulation.CurrentState.Identity != newPopulation.CurrentState.Identity)
                continue;

            var dominantPopulation = otherPopulation.CurrentState.DominanceProperty >= newPopulation.CurrentState.DominanceProperty ? otherPopulation : newPopulation;
            var subservientPopulation = dominantPopulation == otherPopulation ? newPopulation : otherPopulation;
            PerformJoin(dominantPopulation, subservientPopulation);
            return;
          }
        }

        /// <summary>
        /// Tests every pair of populations in each populated cell with JoinFunc, earlier population
        /// in slot 0 and later in slot 1, and joins them when the result is positive.
        /// </summary>
        public void PerformJoins()
        {
            foreach (var cell in CellsWhichHaveEverBeenPopulatedList)
            { var populations = cell.CurrentState.Populations;
                if (populations.Count <= 1)
                    continue;

                bool needToRecalculateAggregates = false;
                // A join ends the loser, which removes it from this list, so later entries shift
                // down one. When next loses, j steps back to test the entry that moved into its
                // place; when prev loses, i steps back and the inner loop restarts. For example,
                // with A, B, C, if A absorbs B then C moves to index 1 and is tested against A
                // next.
                for (int i = 0; i < populations.Count - 1; i++)
                {
                    var prev = populations[i];
                    _joinFuncParameters[0] = prev.CurrentState.Properties;
                    for (int j = i + 1; j < populations.Count; j++)
                    {
                        var next = populations[j];
                        _joinFuncParameters[1] = next.CurrentState.Properties;
                        var potential = JoinFunc(_joinFuncParameters);
                        _currentTurnLog.JoinCalculationsCount++;

                        if (potential <= 0)
                            continue;

                        // Ties go to prev, the earlier population in the list.
                        var prevDominates = prev.CurrentState.DominanceProperty >= next.CurrentState.DominanceProperty;
                        var dominantPopulation = prevDominates ? prev : next;
                        var subservientPopulation = prevDominates ? next : prev;
                        PerformJoin(dominantPopulation, subservientPopulation);
                        needToRecalculateAggregates = true;

                        // When the join absorbs another identity's population inside that
                        // identity's capital cell, the whole identity passes to the winner.
                        if (subservientPopulation.CurrentState.Identity != dominantPopulation.CurrentState.Identity)
                            if (subservientPopulation.CurrentState.Identity.CapitalCell == subservientPopulation.Cell)
                                EnactCapitalOverthrow(subservientPopulation.CurrentState.Identity, dominantPopulation.CurrentState.Identity);

                        _currentTurnLog.JoinsCount++;
                        // Retry this population again... see if we can do another join
                        if (prevDominates)
                            j--;
                        else
                        { i--;
                            break;
                        }
                    }
                }
                // Cell aggregates are recalculated once per cell, after all of its joins.
                if (needToRecalculateAggregates)
                    cell.CurrentState.RecalculateAggregates();
            }
        }

        /// <summary>
        /// Merges the subservient population into the dominant one in place and ends the
        /// subservient one. Sizes add, so 30 and 20 give 50; every other property with a merge
        /// function is replaced by that function's result.
        /// </summary>
        private void PerformJoin(Population dominantPopulation, Population subservientPopulation)
        {
            // To avoid changing any of the "next" population's values, which we may rely on during the loop,
            // let's take a copy...
            if(_dominantPopulationPropertiesCopy == null)
                _dominantPopulationPropertiesCopy = new float[PopulationPropertiesCount];
            // The copies hold the values from before the merge, including the dominant
            // population's old size, so every merge formula sees the same inputs whatever order
            // the properties are written in.
            Array.Copy(dominantPopulation.CurrentState.Properties, _dominantPopulationPropertiesCopy, PopulationPropertiesCount);
            if(_subservientPopulationPropertiesCopy == null)   
                _subservientPopulationPropertiesCopy = new float[PopulationPropertiesCount];
            Array.Copy(subservientPopulation.CurrentState.Properties, _subservientPopulationPropertiesCopy, PopulationPropertiesCount);

            // Set up formula parameters...
            var targetState = dominantPopulation.Cell.CurrentState;
            var identityState = dominantPopulation.CurrentState.Identity.CurrentState;
            // Merge parameter slots: 0 is the dominant copy, 1 and 2 the dominant identity's
            // totals and averages, 3 to 5 the dominant population's cell, 6 the subservient copy,
            // and 7 the special parameters.
            _mergeFuncParameters[0] = _dominantPopulationPropertiesCopy;
            _mergeFuncParameters[1] = identityState.PopulationTotals;
            _mergeFuncParameters[2] = identityState.PopulationAverages;
            _mergeFuncParameters[3] = targetState.Properties;
            _mergeFuncParameters[4] = targetState.PopulationTotals;
            _mergeFuncParameters[5] = targetState.PopulationAverages;
            _mergeFuncParameters[6] = _subservientPopulationPropertiesCopy;
            _mergeFuncParameters[7] = _mergeFuncSpecialParameters;
            
            // Merge
            var props = dominantPopulation.CurrentState.Properties;
            
            // Merge populations together...
            dominantPopulation.CurrentState.SizeProperty += subservientPopulation.CurrentState.SizeProperty;
            for(int i = 0; i < PopulationPropertiesCount; i++)
            { var mergeFunc = PopulationProperties[i].MergeFunc;
                if (mergeFunc == null)
                    continue;

                // Size was already summed above, so its merge function is skipped.
                if (i == PopulationSizePropertyIndex)   
                    continue;
                // MergeValue1 and MergeValue2 of the special parameters hold this property's
                // dominant and subservient values, so one shared formula can merge any property.
                _mergeFuncSpecialParameters[(int)SpecialParameterIndex.MergeValue1] = _dominantPopulationPropertiesCopy[i];
                _mergeFuncSpecialParameters[(int)SpecialParameterIndex.MergeValue2] = _subservientPopulationPropertiesCopy[i];
                props[i] = mergeFunc(_mergeFuncParameters);
            }
            // Ending removes the subservient population from its cell and identity and may end
            // that identity.
            EndPopulation(subservientPopulation);
        }

        /// <summary>
        /// Checks that each identity has at most one population in any populated cell, the rule
        /// that same-identity joins keep.
        /// </summary>
        private void AssertNoIdentitiesAppearMultipleTimesInAnyCell()
        {
            foreach(var hex in CellsWhichHaveEverBeenPopulatedList)
            {
                var populationGrouping = hex.CurrentState.Populations.GroupBy(x => x.CurrentState.Identity).ToList();
                if(populationGrouping.Any(x => x.Count() > 1))
                    throw new Exception("Identity has appeared multiple times in a hex");
            }                
        }
        /// <summary>
        /// Moves every population of the overthrown identity to the dominant one, recomputes each
        /// one's capital distance to the dominant capital, and resets identity age to 0. Each is
        /// then merged with any population of the dominant identity in the same cell, and the
        /// overthrown identity ends.
        /// </summary>
        public void EnactCapitalOverthrow(Identity overthrownIdentity, Identity dominantIdentity)
        {
            // A coup has taken place!
            var coup = overthrownIdentity.CurrentState.Populations.ToList();
            overthrownIdentity.CurrentState.Populations.Clear();
            dominantIdentity.CurrentState.Populations.UnionWith(coup);
            coup.ForEach(population =>
            {
                population.CurrentState.Identity = dominantIdentity;

                // Does the coup make sense for the new identity?
                if (population.CurrentState.HasCapitalDistanceProperty)
                    population.CurrentState.CapitalDistanceProperty = CalculateShortestPath(population.Cell, population.CurrentState.Identity.CapitalCell, population.CurrentState.Identity);
                if (population.CurrentState.HasIdentityAgeProperty)
                    population.CurrentState.IdentityAgeProperty = 0;

                CheckForPopulationsOfSameIdentityAndMerge(population);
            });
            EndIdentity(overthrownIdentity);
        }

        /// <summary>
        /// For each identity with more than one population, tests every population outside the
        /// capital cell with SplitFunc. Each population with a positive result becomes a new
        /// identity that has its own cell as capital and the old identity as parent.
        /// </summary>
        public void PerformSplits()
        {
            // The snapshot is needed because CreateIdentity can append to Identities; identities
            // created here are not tested this turn.
            foreach (var identity in Identities.ToList())
            { var state = identity.CurrentState;
                if (state.Populations.Count <= 1)
                    continue;

                // Identity totals and averages are set once per identity, so every test for it
                // uses the values from before any of its splits.
                _splitFuncParameters[1] = state.PopulationTotals;
                _splitFuncParameters[2] = state.PopulationAverages;

                bool needToRecalculateAggregates = false;
                foreach (var population in state.Populations.ToList())
                {
                    if (population.Cell == identity.CapitalCell)
                        continue;

                    // Stops once only one population remains, so a split never takes an identity's
                    // last population.
                    if(state.Populations.Count <= 1)
                        break;

                    var targetState = population.Cell.CurrentState;
                    _splitFuncParameters[0] = population.CurrentState.Properties;
                    _splitFuncParameters[3] = targetState.Properties;
                    _splitFuncParameters[4] = targetState.PopulationTotals;
                    _splitFuncParameters[5] = targetState.PopulationAverages;
                    var potential = SplitFunc(_splitFuncParameters);
                    _currentTurnLog.SplitCalculationsCount++;

                    if(potential <= 0)
                        continue;

                    identity.CurrentState.Populations.Remove(population);
                    var newIdentity = CreateIdentity(population.Cell, identity);
                    newIdentity.CurrentState.Populations.Add(population);
                    population.CurrentState.Identity = newIdentity;
                    newIdentity.CurrentState.IsAggregatesDirty = true;
                    // The split population sits in its identity's capital, so its capital distance
                    // is 0, and its identity age starts again at 0.
                    if(population.CurrentState.HasCapitalDistanceProperty)
                        population.CurrentState.CapitalDistanceProperty = 0;
                    if (population.CurrentState.HasIdentityAgeProperty)
                        population.CurrentState.IdentityAgeProperty = 0;
                    needToRecalculateAggregates = true;
                    _currentTurnLog.SplitsCount++;
                }
                if (needToRecalculateAggregates)
                    state.IsAggregatesDirty = true;
            }
        }

        /// <summary>
        /// Checks that no identity alive now has been left without populations.
        /// </summary>
        public void AssertNoAliveIdentitiesWithoutPopulations()
        {
            foreach(var id in Identities)
                if(id.CurrentState.IsAliveNow && !id.CurrentState.Populations.Any())
                    throw new Exception("Identity is alive with no populations");
        }

        public void ReorderPopulationsInEachCell()
        { // Sort the populations of every populated cell by dominance and refresh their stack positions...
            // Populations are sorted with PopulationDominanceDescendingComparer, and each one's
            // stack position becomes its index in the sorted list.
            var comparer = new PopulationDominanceDescendingComparer();
            foreach (var cell in CellsWhichHaveEverBeenPopulatedList)
            { var count = cell.CurrentState.Populations.Count;
                if(count == 0)
                    continue;

                // A single population needs no sort and always sits at position 0.
                if(count == 1)
                    cell.CurrentState.Populations[0].CurrentState.StackPosition = 0;
                else
                {
                    cell.CurrentState.Populations.Sort(comparer);
                    for(int i = 0; i < count; i++)
                        cell.CurrentState.Populations[i].CurrentState.StackPosition = i;
                }
            }
        }

        /// <summary>
        /// With dirtyOnly false, the default used by TakeTurn, every populated cell is
        /// recalculated. With true, only cells marked dirty are.
        /// </summary>
        public void UpdateCellAggregates(bool dirtyOnly = false)
        {
            foreach (var hex in CellsWhichHaveEverBeenPopulatedList.Where(x => x.CurrentState.IsAggregatesDirty || !dirtyOnly))
                hex.CurrentState.RecalculateAggregates();
        }

        /// <summary>
        /// Same rule for identities; with dirtyOnly false, recycled identities are recalculated
        /// too.
        /// </summary>
        public void UpdateIdentityAggregates(bool dirtyOnly = false)
        {
            foreach (var identity in Identities.Where(x => x.CurrentState.IsAggregatesDirty || !dirtyOnly))
               identity.CurrentState.RecalculateAggregates();
        }

        /// <summary>
        /// The turn breakpoint is recorded before TurnTaken fires. BreakpointsHit is raised
        /// afterwards, and only when something was recorded.
        /// </summary>
        public void EndTurn()
        {
            // Simulation breakpoints...
            if (DoBreakpointOnTurn && TurnCounter.CurrentTurn == BreakpointTurnNumber)
                OnBreakpointTurnNumber();

            TurnTaken?.Invoke(this, new TurnTakenEventArgs
            {
                TurnLog = _currentTurnLog,
            });

            if (BreakpointsHitThisTurn.Count>0)
                OnBreakpointsHit();
        }

        /// <summary>
        /// Discards everything after the current turn. Identities and populations that have not
        /// started are recycled, end turns are cleared wherever the current state has not ended,
        /// and the future states of identities, populations and cells are reset.
        /// </summary>
        public void ForgetFuture()
        {
            foreach (var identity in Identities.Where(x => !x.IsInRecycleBin))
            {
                // Get rid of identities and populations that never started
                if (!identity.CurrentState.HasStarted)
                    RecycleIdentity(identity);
                else
                {
                    // Forget the "end"'s of identities and populations
                    if (identity.EndTurn != null & !identity.CurrentState.HasEnded)
                        identity.EndTurn = null;
                }

                identity.FutureStates.ForEach(x => x.Reset());
            }

            foreach (var population in Populations.Where (x => !x.IsInRecycleBin))
            {
                // Get rid of identities and populations that never started				
                if (!population.CurrentState.HasStarted)
                    RecyclePopulation(population);
                else
                {
                    // Forget the "end"'s of identities and populations
                    if (population.EndTurn != null && !population.CurrentState.HasEnded)
                        population.EndTurn = null;
                }

                population.FutureStates.ForEach(x => x.Reset());
            }

            foreach (var hex in Cells)
                hex.FutureStates.ForEach(x => x.Reset());
        }

        /// <summary>
        /// Called from StartTurn, so hits never carry over from one turn to the next.
        /// </summary>
        public void ResetBreakpoints()
        {
            BreakpointsHitThisTurn.Clear();
        }

        /// <summary>
        /// NaN counts as an infinity for breakpoint purposes.
        /// </summary>
        public static bool IsValueInfinity(float value)
        {
            return float.IsInfinity(value) || float.IsNaN(value);
        }

        /// <summary>
        /// Records an infinity breakpoint that names the property, the population and its cell.
        /// </summary>
        public void OnPopulationPropertyInfinity(Population population, int populationPropertyIndex)
        {
            // Break
            BreakpointsHitThisTurn.Add(new Breakpoint
            {
                Type = BreakpointType.Infinity,
                Cell = population.Cell,
                Population = population,
                PopulationPropertyIndex = populationPropertyIndex,
                Description = PopulationProperties[populationPropertyIndex].Name + " gone to infinity"
            });
        }

        /// <summary>
        /// Widens the property's range by a fraction at each end. For example, a range of 0 to 100
        /// with a percentage of 0.1 flags values below 0 or above 110.
        /// </summary>
        public bool IsValueOutOfRange(PopulationProperty property, float value)
        {
            // Is out of range for this property
            return value < property.FromValue * (1.0f - BreakpointOutOfRangePercentage) ||
                value > property.ToValue * (1.0f + BreakpointOutOfRangePercentage);
        }

        public void SetOutOfRangePercentage(float percentage)
        {
            BreakpointOutOfRangePercentage = percentage;
        }

        /// <summary>
        /// The description includes the value and the configured range.
        /// </summary>
        public void OnPopulationPropertyOutOfRange(Population population, int populationPropertyIndex)
        {
            BreakpointsHitThisTurn.Add(new Breakpoint
            {
                Type = BreakpointType.OutOfRange,
                Cell = population.Cell,
                Population = population,
                PopulationPropertyIndex = populationPropertyIndex,
                Description = PopulationProperties[populationPropertyIndex].Name + " = " + population.CurrentState.Properties[populationPropertyIndex] + ", out of range (" + PopulationProperties[populationPropertyIndex].FromValue + " to " + PopulationProperties[populationPropertyIndex].ToValue + ")"
            });
        }

        /// <summary>
        /// Sets the property, operator and value that IsConditionMet tests.
        /// DoBreakpointOnConditionMet must also be true for the check to run.
        /// </summary>
        public void SetBreakpointOnConditionMet(int populationPropertyIndex, BreakpointOperator _operator, float value)
        {
            BreakpointConditionMetPopulationPropertyIndex = populationPropertyIndex;
            BreakpointConditionMetOperator = _operator;
            BreakpointConditionMetValue = value;
        }

        /// <summary>
        /// EqualTo compares floats exactly, and an unknown operator never matches.
        /// </summary>
        public bool IsConditionMet(Population population)
        {
            switch (BreakpointConditionMetOperator)
            {
                case BreakpointOperator.LessThan:
                    return population.CurrentState.Properties[BreakpointConditionMetPopulationPropertyIndex] < BreakpointConditionMetValue;
                case BreakpointOperator.GreaterThan:
                    return population.CurrentState.Properties[BreakpointConditionMetPopulationPropertyIndex] > BreakpointConditionMetValue;
                case BreakpointOperator.EqualTo:
                    return population.CurrentState.Properties[BreakpointConditionMetPopulationPropertyIndex] == BreakpointConditionMetValue;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The description shows the property, its value and the comparison, for example "size =
        /// 120 (greater than 100)".
        /// </summary>
        public void OnPopulationConditionMet(Population population)
        {
            BreakpointsHitThisTurn.Add(new Breakpoint
            {
                Type = BreakpointType.ConditionMet,
                Cell = population.Cell,
                Population = population,
                PopulationPropertyIndex = BreakpointConditionMetPopulationPropertyIndex,
                Description = PopulationProperties[BreakpointConditionMetPopulationPropertyIndex].Name + " = " + population.CurrentState.Properties[BreakpointConditionMetPopulationPropertyIndex] + " (" + (BreakpointConditionMetOperator == BreakpointOperator.EqualTo ? "equal to" : BreakpointConditionMetOperator == BreakpointOperator.GreaterThan ? "greater than" : BreakpointConditionMetOperator == BreakpointOperator.LessThan ? "less than" : "") + " " + BreakpointConditionMetValue + ")"
            });
        }

        /// <summary>
        /// DoBreakpointOnTurn must also be true for this turn number to be checked in EndTurn.
        /// </summary>
        public void SetBreakpointOnTurnNumber(int turnNumber)
        {
            BreakpointTurnNumber = turnNumber;
        }

        /// <summary>
        /// Turn breakpoints carry no cell or population.
        /// </summary>
        public void OnBreakpointTurnNumber()
        {
            BreakpointsHitThisTurn.Add(new Breakpoint
            {
                Type = BreakpointType.TurnNumber,
                Description = "Reached turn " + BreakpointTurnNumber
            });
        }

        /// <summary>
        /// The event receives the live list, which ResetBreakpoints clears at the start of the next
        /// turn.
        /// </summary>
        private void OnBreakpointsHit()
        {
            BreakpointsHit?.Invoke(this, new BreakpointHitEventArgs
            {
                Breakpoints = BreakpointsHitThisTurn
            });
        }

        #endregion

        /// <summary>
        /// Disposes every cell, identity and population, then clears and drops all collections and
        /// references, so the simulation cannot take turns afterwards.
        /// </summary>
        public void Dispose()
        {
            Cells.ForEach(x => x.Dispose());
            Cells.Clear();
            Cells = null;
            CellsWhichHaveEverBeenPopulatedList.Clear();
            CellsWhichHaveEverBeenPopulatedList = null;
            CellsWhichHaveEverBeenPopulatedHashSet.Clear();
            CellsWhichHaveEverBeenPopulatedHashSet = null;
            CellsById.Clear();
            CellsById = null;
            Identities.ForEach(x => x.Dispose());
            Identities.Clear();
            Identities = null;
            RecyclableIdentities.Clear();
            RecyclableIdentities = null;
            Populations.ForEach(x => x.Dispose());
            Populations.Clear();
            Populations = null;
            RecyclablePopulations.Clear();
            RecyclablePopulations = null;
            Configuration = null;
            TurnCounter = null;
            JourneyNodesByPopulationId.Clear();
            JourneyNodesByPopulationId = null;
            _journeyRoot = null;
        }

        /// <summary>
        /// Event data that carries a single population.
        /// </summary>
        public class PopulationEventArgs : EventArgs
        {
            public Population Population { get; set; }
        }

        /// <summary>
        /// Payload of TurnTaken, carrying the log filled during the turn.
        /// </summary>
        public class TurnTakenEventArgs
        {
            public SimulationTurnLog TurnLog { get; set; }
        }

        /// <summary>
        /// Which check recorded a breakpoint.
        /// </summary>
        public enum BreakpointType
        {
            Infinity,
            OutOfRange,
            ConditionMet,
            TurnNumber,
        }

        /// <summary>
        /// One recorded hit. Cell and Population are null for turn breakpoints, and
        /// PopulationPropertyIndex then keeps its default of 0.
        /// </summary>
        public class Breakpoint
        {
            public BreakpointType Type;
            public Cell Cell;
            public Population Population;
            public int PopulationPropertyIndex;
            public string Description;
        }
    }
}
