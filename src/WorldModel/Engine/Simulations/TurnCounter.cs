/*
 * Maps turn numbers onto slots of a ring of TurnsToRemember entries, shared by cells and
 * identities whose state arrays are indexed by its values. It tracks the current, previous, oldest
 * and latest remembered turns with their slots. GoNext moves forward and drops the oldest turn
 * once the ring is full; GoPrevious steps back while keeping later turns as a remembered future
 * until ForgetFuture drops them or GoNext moves past them. CurrentTurnChanged fires after each
 * GoNext and GoPrevious, but not after Reset.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WorldModel.Engine.Simulations
{
    public class TurnCounter
    {
        public TurnCounter(int turnsToRemember, int initialTurn = 1)
        {
            TurnsToRemember = turnsToRemember;
            // Places the initial turn in slot 0 with nothing older or newer remembered.
            Reset(initialTurn);
        }
        public event EventHandler CurrentTurnChanged;

        public int TurnsToRemember;
        public int CurrentTurn;
        public int CurrentIndex;
        public int PreviousTurn;
        public int PreviousIndex;
        public int OldestRememberedTurn;
        public int OldestRememberedIndex;
        public int LatestRememberedTurn;
		public int LatestRememberedIndex;

        public void GoNext()
        {
            PreviousTurn = CurrentTurn;
            PreviousIndex = CurrentIndex;
            CurrentTurn++;
            // Wraps around the ring; with 3 slots, index 2 moves to 0.
            CurrentIndex = Mod(CurrentIndex + 1);

            // The ring keeps at most TurnsToRemember turns; with 3 slots holding turns 1 to 3,
            // moving to turn 4 gives 4 - 1 = 3, so the oldest becomes turn 2 and its slot moves on
            // by one.
            if (CurrentTurn - OldestRememberedTurn >= TurnsToRemember)
            {
                OldestRememberedTurn = CurrentTurn - TurnsToRemember + 1;
                OldestRememberedIndex = Mod(OldestRememberedIndex + 1);
            }

            // When replaying forward after GoPrevious, the latest turn stays put until the counter
            // passes it.
            if (CurrentTurn > LatestRememberedTurn)
            {
				LatestRememberedTurn = CurrentTurn;
				LatestRememberedIndex = CurrentIndex;
			}

			CurrentTurnChanged?.Invoke(this, null);
        }
        public void GoPrevious()
        {
            // The oldest turn has no remembered predecessor, so stepping back from it is refused.
            if (IsAtEarliestRememberedTurn) throw new InvalidOperationException("Cannot go back any further.");

            CurrentTurn = PreviousTurn;
            CurrentIndex = PreviousIndex;
            PreviousTurn--;
            // The previous slot is derived from the new current slot so it wraps the same way.
            PreviousIndex = Mod(CurrentIndex - 1);

			CurrentTurnChanged?.Invoke(this, null);
		}
        public void Reset(int initialTurn)
        {
            CurrentTurn = OldestRememberedTurn = LatestRememberedTurn = initialTurn;
            CurrentIndex = OldestRememberedIndex = LatestRememberedIndex = 0;
            PreviousTurn = initialTurn - 1;
            // Mod(-1) gives the last slot, for example 2 with 3 slots.
            PreviousIndex = Mod(CurrentIndex - 1);
        }
		public bool IsAtEarliestRememberedTurn => CurrentTurn == OldestRememberedTurn;
		public bool IsAtLatestRememberedTurn => CurrentTurn == LatestRememberedTurn;
		/// <summary>
		/// Later turns are no longer reported as future, and the next GoNext makes the new turn the
		/// latest.
		/// </summary>
		public void ForgetFuture()
		{
			LatestRememberedTurn = CurrentTurn;
			LatestRememberedIndex = CurrentIndex;
		}

		public List<int> GetFutureIndexes()
        {
            // One index per turn after the current one; with 4 slots, current index 3 and two
            // later turns, Range(0, 2) gives [0, 1], and Mod keeps any value past the end inside
            // the ring.
            int count = LatestRememberedTurn - CurrentTurn;
            return Enumerable.Range(Mod(CurrentIndex + 1), count).Select(Mod).ToList();
        }

        public int Mod(int index)
        {
            // Adding TurnsToRemember first keeps results non-negative for indexes down to
            // -TurnsToRemember, which covers the -1 passed in by the callers.
            return (index + TurnsToRemember) % TurnsToRemember;
        }
    }
}
