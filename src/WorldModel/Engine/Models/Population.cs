/*
 * Models one population as a reusable object holding a fixed ring of per-turn State snapshots, one
 * per remembered turn. The shared TurnCounter supplies which array slot is current, previous,
 * oldest or future, so those views follow the counter. Reset clears every field and State for
 * reuse while keeping the arrays allocated; Dispose releases references and leaves the object
 * unusable. Each State keeps property values in a float array, and named accessors read the slots
 * whose indexes were passed at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WorldModel.Engine.Simulations;

namespace WorldModel.Engine.Models
{
    public class Population : IDisposable
    {
        public int Id;

        public int Index;

        public int? ParentId;

        private TurnCounter _turnCounter;

        public Cell Cell;

        public int StartTurn;

        public int? EndTurn;

        public JourneyNode JourneyNode;

        public State[] States;

        public bool IsInRecycleBin;

        /// <summary>
        /// TurnsToRemember is read once here, so the ring size is fixed for the object's life; all
        /// States share the same property count and slot indexes.
        /// </summary>
        public Population(TurnCounter turnCounter, int populationPropertiesCount, int populationSizePropertyIndex, int populationDominancePropertyIndex, int populationCapitalDistancePropertyIndex, int populationSeaMigratePropertyIndex, int populationIdentityAgePropertyIndex)
        {
            _turnCounter = turnCounter;
            States = new State[_turnCounter.TurnsToRemember];
            for(int i = 0; i < States.Length; ++i)
            {
                States[i] = new State(populationPropertiesCount, populationSizePropertyIndex, populationDominancePropertyIndex, populationCapitalDistancePropertyIndex, populationSeaMigratePropertyIndex, populationIdentityAgePropertyIndex);
            }
        }

        public State CurrentState => States[_turnCounter.CurrentIndex];

        public State PreviousState => States[_turnCounter.PreviousIndex];

        public State OldestState => States[_turnCounter.OldestRememberedIndex];

        public List<State> FutureStates => _turnCounter.GetFutureIndexes().Select(i => States[i]).ToList();

        /// <summary>
        /// True when the population ended before the oldest turn still held, for example EndTurn 10
        /// with OldestRememberedTurn 12; a population without an EndTurn never qualifies.
        /// </summary>
        public bool HasEndedBeforeICanRemember => EndTurn.HasValue && EndTurn.Value < _turnCounter.OldestRememberedTurn;

        /// <summary>
        /// Prepares the object for reuse: the State arrays and lists stay allocated and are only
        /// cleared.
        /// </summary>
        public void Reset()
        {
            Id = -1;
            ParentId = -1;
            Cell = null;
            StartTurn = -1;
            EndTurn = null;
            JourneyNode = null;
            for(int i = 0, length = States.Length; i < length; ++i)
            {
                States[i].Reset();
            }
        }

        public override string ToString()
        {
            return "pop #" + Id;
        }

        /// <summary>
        /// Afterwards States is null, so the state views and Reset throw; the object must not be
        /// used again.
        /// </summary>
        public void Dispose()
        {
            States.ToList().ForEach(x =>
                {
                    x.Properties = null;
                    x.Identity = null;
                    x.MigrationInfos.Clear();
                    x.MigrationInfos = null;
                    x.BestMigrationInfo = null;
                }
            );
            Cell = null;
            States = null;
            JourneyNode = null;
            _turnCounter = null;
        }

        public class State
        {
            /// <summary>
            /// Slot indexes into Properties, fixed at construction; the capital distance and
            /// identity age slots may be -1 to mean the property is absent.
            /// </summary>
            public int _populationSizePropertyIndex;

            private int _populationDominancePropertyIndex;

            private int _populationCapitalDistancePropertyIndex;

            private int _populationSeaMigratePropertyIndex;

            private int _populationIdentityAgePropertyIndex;

            public Identity Identity;

            public float[] Properties;

            public bool HasStarted;

            public bool HasEnded;

            public int StackPosition;

            public List<MigrationInfo> MigrationInfos = new List<MigrationInfo>();

            public MigrationInfo BestMigrationInfo;

            public bool IsMigrationPossible;

            public State(int populationPropertiesCount, int populationSizePropertyIndex, int populationDominancePropertyIndex, int populationCapitalDistancePropertyIndex, int populationSeaMigratePropertyIndex, int populationIdentityAgePropertyIndex)
            {
                _populationSizePropertyIndex = populationSizePropertyIndex;
                _populationDominancePropertyIndex = populationDominancePropertyIndex;
                _populationCapitalDistancePropertyIndex = populationCapitalDistancePropertyIndex;
                _populationSeaMigratePropertyIndex = populationSeaMigratePropertyIndex;
                _populationIdentityAgePropertyIndex = populationIdentityAgePropertyIndex;
                Properties = new float[populationPropertiesCount];
            }

            public bool IsAliveNow => HasStarted && !HasEnded;

            public void Reset()
            {
                Identity = null;
                HasStarted = false;
                HasEnded = false;
                StackPosition = 0;
                // Zeroes the values but keeps the array, so the property count stays the same.
                Array.Clear(Properties, 0, Properties.Length);
                MigrationInfos.Clear();
                BestMigrationInfo = null;
            }

            public float SizeProperty
            {
                get { return Properties[_populationSizePropertyIndex]; }
                set { Properties[_populationSizePropertyIndex] = value; }
            }

            public float DominanceProperty
            {
                get { return Properties[_populationDominancePropertyIndex]; }
                set { Properties[_populationDominancePropertyIndex] = value; }
            }

            /// <summary>
            /// Check this before using CapitalDistanceProperty: with index -1 the accessor would
            /// read Properties[-1] and throw.
            /// </summary>
            public bool HasCapitalDistanceProperty => _populationCapitalDistancePropertyIndex > -1;

            public float CapitalDistanceProperty
            {
                get { return Properties[_populationCapitalDistancePropertyIndex]; }
                set { Properties[_populationCapitalDistancePropertyIndex] = value; }
            }

            public float SeaMigrateProperty
            {
                get { return Properties[_populationSeaMigratePropertyIndex]; }
                set { Properties[_populationSeaMigratePropertyIndex] = value; }
            }

            /// <summary>
            /// Check this before using IdentityAgeProperty, for the same reason as
            /// HasCapitalDistanceProperty.
            /// </summary>
            public bool HasIdentityAgeProperty => _populationIdentityAgePropertyIndex > -1;

            public float IdentityAgeProperty
            {
                get { return Properties[_populationIdentityAgePropertyIndex]; }
                set { Properties[_populationIdentityAgePropertyIndex] = value; }
            }

            /// <summary>
            /// One candidate move recorded in MigrationInfos: target cell, potential, amount and
            /// flags.
            /// </summary>
            public class MigrationInfo
            {
                public Cell Cell;

                public float Potential;

                public int Amount;

                public bool IsSeaMigration;

                public bool IsBestMigration;

                public bool HasSameIdentityAlready;
            }
        }
    }

}
