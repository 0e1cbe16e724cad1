/*
 * Exercises the engine's AI helpers: A* search through a single solver and through a manager that
 * spends a per-update budget across queued requests, a finite state machine, a roulette wheel, a
 * random deck, a weighted list pick, a Markov chain and a grammar read from XML. The path tests
 * supply two small PathSpec subclasses: a grid where walls are priced rather than removed, and a
 * graph of weighted two-way edges with a zero heuristic. Every random source is seeded, so each
 * draw the tests assert on repeats from run to run. The grammar tests write their XML to a
 * temporary file and pass its path to the grammar's constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Jalromex.AI;
using Jalromex.Core;
using Xunit;

namespace Tests
{
    public class EngineAITests
    {
        class Cell
        {
            public int X, Y;
            public Cell(int x, int y) { X = x; Y = y; }
        }

        // Grid path spec: '#' is a wall, neighbours are the four orthogonal cells.
        class GridSpec : PathSpec<Cell>
        {
            /// <summary>
            /// Indexed [x, y], column first, while mRows is indexed row y first and then character
            /// x.
            /// </summary>
            Cell[,] mCells;
            string[] mRows;
            public GridSpec(string[] rows, Cell[,] cells, Cell start, Cell end) : base(start, end) { mRows = rows; mCells = cells; }
            public override bool AstarEndCondition(Cell c) { return false; }
            /// <summary>
            /// Manhattan distance to the end cell: from (0,0) to (2,0) it gives 2. Each step costs
            /// at least 1, so this never overestimates.
            /// </summary>
            public override float AstarHeuristic(Cell c) { return Math.Abs(c.X - EndNode.X) + Math.Abs(c.Y - EndNode.Y); }
            public override List<Cell> AstarGetNodeNeighbours(Cell c)
            {
                List<Cell> list = new List<Cell>();
                int[] dx = { 1, -1, 0, 0 }, dy = { 0, 0, 1, -1 };
                for (int i = 0; i < 4; i++)
                {
                    int x = c.X + dx[i], y = c.Y + dy[i];
                    // The width comes from the first row, so every row must be as long as it. Wall
                    // cells are still returned here and are priced by AstarGetCostFromParent.
                    if (y >= 0 && y < mRows.Length && x >= 0 && x < mRows[0].Length) list.Add(mCells[x, y]);
                }
                return list;
            }
            /// <summary>
            /// The no-path test expects a float.MaxValue step to shut a cell off entirely, not
            /// merely to make it dear.
            /// </summary>
            public override float AstarGetCostFromParent(Cell from, Cell to) { return mRows[to.Y][to.X] == '#' ? float.MaxValue : 1.0f; }
            public override void RenderOpenNode(Cell node) { }
            public override void RenderClosedNode(Cell node, Cell parent) { }
        }

        // Cells joined by weighted edges, each listed from both ends in the order joined; no
        // heuristic.
        class GraphSpec : PathSpec<Cell>
        {
            /// <summary>
            /// Keyed by Cell reference, since Cell does not override equality; each inner map holds
            /// a cell's neighbours and their edge costs.
            /// </summary>
            Dictionary<Cell, Dictionary<Cell, float>> mEdges = new Dictionary<Cell, Dictionary<Cell, float>>();
            public GraphSpec(Cell start, Cell end) : base(start, end) { }
            /// <summary>
            /// Creates each end's map on first use and writes the cost both ways. Joining the same
            /// pair again overwrites the earlier cost.
            /// </summary>
            public void Join(Cell a, Cell b, float cost)
            {
                foreach (Cell c in new[] { a, b })
                    if (!mEdges.ContainsKey(c)) mEdges[c] = new Dictionary<Cell, float>();
                mEdges[a][b] = cost;
                mEdges[b][a] = cost;
            }
            public override bool AstarEndCondition(Cell c) { return false; }
            public override float AstarHeuristic(Cell c) { return 0; }
            /// <summary>
            /// A cell that was never joined has no entry, so asking for its neighbours throws
            /// KeyNotFoundException.
            /// </summary>
            public override List<Cell> AstarGetNodeNeighbours(Cell c) { return mEdges[c].Keys.ToList(); }
            public override float AstarGetCostFromParent(Cell from, Cell to) { return mEdges[from][to]; }
            public override void RenderOpenNode(Cell node) { }
            public override void RenderClosedNode(Cell node, Cell parent) { }
        }

        /// <summary>
        /// The grid has rows[0].Length columns; the search starts at the top-left cell and ends at
        /// the top-right one, e.g. (0,0) to (2,0) for three-wide rows.
        /// </summary>
        static GridSpec MakeGrid(params string[] rows)
        {
            Cell[,] cells = new Cell[rows[0].Length, rows.Length];
            for (int x = 0; x < rows[0].Length; x++)
                for (int y = 0; y < rows.Length; y++)
                    cells[x, y] = new Cell(x, y);
            return new GridSpec(rows, cells, cells[0, 0], cells[rows[0].Length - 1, 0]);
        }

        [Fact]
        public void AStarManagerFindsPathAroundWall()
        {
            AstarManager<Cell> manager = new AstarManager<Cell>();
            // The wall in column 1 blocks rows 0 and 1, so the route runs down column 0, across
            // row 2 and up column 2: (0,0),(0,1),(0,2),(1,2),(2,2),(2,1),(2,0), which is 7 cells
            // ending at x 2.
            uint id = manager.Enqueue(MakeGrid(".#.", ".#.", "..."));
            manager.Update(100);

            Assert.Equal(PathStatus.CompletedSuccess, manager.CheckStatus(id));
            // After the claim the manager no longer knows the id, so its status drops to NotFound.
            List<Cell> path = manager.Claim(id, true);
            Assert.Equal(7, path.Count);
            Assert.Equal(2, path[6].X);
            Assert.Equal(PathStatus.NotFound, manager.CheckStatus(id));
        }

        [Fact]
        public void AStarTakesTheCheapestRouteNotTheFirstToReachTheGoal()
        {
            // The start's first edge goes straight to the goal at cost 10; the way round through
            // the middle costs 2.
            Cell start = new Cell(0, 0), middle = new Cell(1, 0), goal = new Cell(2, 0);
            GraphSpec graph = new GraphSpec(start, goal);
            // Joined first, so the goal is the first neighbour offered from the start even though
            // that edge costs 10.
            graph.Join(start, goal, 10);
            graph.Join(start, middle, 1);
            graph.Join(middle, goal, 1);
            AstarSolver<Cell> solver = new AstarSolver<Cell>();
            solver.RequestPath(graph);

            Assert.True(solver.Process(100));
            // start, middle, goal costs 1 + 1 = 2 against 10 for the direct edge.
            Assert.Equal(new List<Cell> { start, middle, goal }, solver.GetFinishedPath());
        }

        [Fact]
        public void AStarManagerUpdateSpendsOnlyItsBudget()
        {
            AstarManager<Cell> manager = new AstarManager<Cell>();
            uint first = manager.Enqueue(MakeGrid(".#.", ".#.", "..."));
            uint second = manager.Enqueue(MakeGrid(".#.", ".#.", "..."));
            manager.Update(1);

            // One expansion is not enough for the first path, and the second is not started.
            Assert.Equal(PathStatus.Processing, manager.CheckStatus(first));
            Assert.Equal(PathStatus.Pending, manager.CheckStatus(second));
        }

        [Fact]
        public void AStarWithNoPathReportsFailure()
        {
            AstarSolver<Cell> solver = new AstarSolver<Cell>();
            // Two rows with a wall down the middle and no row below it leave no route from (0,0)
            // to (2,0).
            solver.RequestPath(MakeGrid(".#.", ".#."));

            // Process still reports true when the search has finished without a path.
            Assert.True(solver.Process(100));
            Assert.Null(solver.GetFinishedPath());
            // The finished result can be taken only once: the first call gives null and the second
            // throws.
            Assert.Throws<Exception>(() => solver.GetFinishedPath());
        }

        [Fact]
        public void AStarFromTheGoalItselfGivesTheOneNodePath()
        {
            AstarSolver<Cell> solver = new AstarSolver<Cell>();
            // One column of two rows: the start cell (0,0) is also the end cell, so the path holds
            // just that one cell.
            GridSpec grid = MakeGrid(".", ".");
            solver.RequestPath(grid);

            Assert.True(solver.Process(100));
            Assert.Equal(new List<Cell> { grid.StartNode }, solver.GetFinishedPath());
        }

        enum Light { None, Red, Green }

        class TimedState : FiniteState<Light>
        {
            Light mNext;
            public int Entered;
            public TimedState(Light name, Light next) : base(name) { mNext = next; }
            /// <summary>
            /// Stays in its own state until more than 1.0 time has passed: 0.5 keeps Red, 2.0 moves
            /// to the next state.
            /// </summary>
            public override Light Update(float time) { return time > 1.0f ? mNext : Name; }
            public override void onEnter() { Entered++; }
        }

        [Fact]
        public void StateMachineUpdateTransitionsToReturnedState()
        {
            FiniteStateMachine<Light> fsm = new FiniteStateMachine<Light>();
            TimedState green = new TimedState(Light.Green, Light.Red);
            fsm.AddState(new TimedState(Light.Red, Light.Green));
            fsm.AddState(green);
            // Reset picks the starting state by name; the assertion on green.Entered expects
            // Green's onEnter to run exactly once, on the one transition.
            fsm.Reset(Light.Red);

            fsm.Update(0.5f);
            Assert.Equal(Light.Red, fsm.GetCurrentStateName());
            fsm.Update(2.0f);
            Assert.Equal(Light.Green, fsm.GetCurrentStateName());
            Assert.Equal(1, green.Entered);
        }

        [Fact]
        public void StateMachineTransitionToUnknownStateThrows()
        {
            FiniteStateMachine<Light> fsm = new FiniteStateMachine<Light>();
            // Only Red is registered, so Update(2.0f) returns Green, which the machine cannot
            // find.
            fsm.AddState(new TimedState(Light.Red, Light.Green));
            fsm.Reset(Light.Red);

            Assert.Throws<NullFSMStateException>(() => fsm.Update(2.0f));
        }

        [Fact]
        public void RouletteWheelDegradingSliceDropsOutUntilReset()
        {
            RouletteWheel<string> wheel = new RouletteWheel<string>(new Random(1));
            // A degrading slice of weight 1 against 0.000001 makes "once" all but certain on the
            // first spin.
            wheel.AddSlice("once", 1.0f, true);
            wheel.AddSlice("rest", 0.000001f);

            Assert.Equal("once", wheel.Spin());
            // The degrading slice has lost its only unit of weight.
            Assert.Equal("rest", wheel.Spin());
            // Restores the degrading slice's weight of 1, so "once" dominates the wheel again.
            wheel.ResetWeights();
            Assert.Equal("once", wheel.Spin());
        }

        [Fact]
        public void RouletteWheelAddOrGrowSliceGrowsExistingSlice()
        {
            RouletteWheel<string> wheel = new RouletteWheel<string>();
            wheel.AddOrGrowSlice("a", 1.0f);
            wheel.AddOrGrowSlice("b", 1.0f);
            // Adds 2 to the existing "a" slice rather than making a third, leaving a at 3 and b at
            // 1.
            wheel.AddOrGrowSlice("a", 2.0f);

            Assert.Equal(2, wheel.NumSlices());
            Assert.Equal("a (3) | b (1)", wheel.ToString());
        }

        [Fact]
        public void SpinningEmptyRouletteWheelThrows()
        {
            // A wheel with no slices has nothing to pick.
            Assert.Throws<Exception>(() => new RouletteWheel<int>().Spin());
        }

        [Fact]
        public void RandomDeckTakeCardEmptiesTheDeck()
        {
            RandomDeck<char> deck = new RandomDeck<char>(new Random(3));
            // 'a' is added with a count of 2, so the deck holds three cards.
            deck.AddCard('a', 2);
            deck.AddCard('b');

            // The leading "" makes each + a string append; char + char alone would add the
            // character codes as integers.
            string drawn = "" + deck.TakeCard() + deck.TakeCard() + deck.TakeCard();
            Assert.Equal(0, deck.Count);
            // Sorting the draws checks that each card came out exactly once, whatever order the
            // seed gives.
            Assert.Equal("aab", string.Concat(drawn.OrderBy(c => c)));
        }

        class Weighted : IWeightedItem
        {
            public float Weight;
            public float GetWeight() { return Weight; }
        }

        [Fact]
        public void WeightedRandomPickSkipsZeroWeightsAndRemoves()
        {
            Weighted zero = new Weighted { Weight = 0.0f };
            Weighted one = new Weighted { Weight = 1.0f };
            List<Weighted> list = new List<Weighted> { zero, one };

            // The zero-weight item is never picked, and passing true removes the picked item from
            // the list.
            Assert.Same(one, new WwRandom(5).RoulettePickFromList(list, true));
            Assert.Equal(new List<Weighted> { zero }, list);
            // With only a zero weight left there is nothing to pick, so null comes back.
            Assert.Null(new WwRandom(5).RoulettePickFromList(list, false));
        }

        [Fact]
        public void MarkovChainGeneratesTrainedSequence()
        {
            MarkovChain<char> chain = new MarkovChain<char>(2, new WwRandom(7));
            // The two-item sequence is refused (false) while the seven-item one below is accepted.
            Assert.False(chain.Train("ab".ToCharArray()));
            Assert.True(chain.Train("abcabca".ToCharArray()));

            string generated = new string(chain.Generate(6).ToArray());
            Assert.Equal(6, generated.Length);
            // xUnit's Contains(expected, actual) checks that "abcabcabc" contains the generated
            // text, so six characters such as "bcabca" must follow the trained a, b, c cycle.
            Assert.Contains(generated, "abcabcabc");
        }

        [Fact]
        public void GrammarExpandsRulesLeftmostFirst()
        {
            // '#' separates symbols in an output: S gives A, b and A gives x, y, so expanding A in
            // place yields x, y, b.
            string file = WriteGrammar("<rules><rule lhs=\"S\"><rhs output=\"A#b\" weight=\"1\"/></rule>"
                + "<rule lhs=\"A\"><rhs output=\"x#y\" weight=\"1.5\"/></rule></rules>");

            StochasticContextFreeGrammar grammar = new StochasticContextFreeGrammar(new WwRandom(1), file);
            Assert.Equal(new List<string> { "x", "y", "b" }, grammar.Generate("S"));
        }

        [Fact]
        public void GrammarWithBadWeightThrows()
        {
            // "lots" is not a number, so reading the weight fails and construction throws.
            string file = WriteGrammar("<rules><rule lhs=\"S\"><rhs output=\"a\" weight=\"lots\"/></rule></rules>");

            Assert.Throws<ScfgException>(() => new StochasticContextFreeGrammar(new WwRandom(1), file));
        }

        static string WriteGrammar(string xml)
        {
            // GetTempFileName creates an empty file and returns its path; the grammar text then
            // overwrites it, and the file is left behind after the test.
            string file = Path.GetTempFileName();
            File.WriteAllText(file, xml);
            return file;
        }
    }
}
