/*
 * Runs game systems on the windowless game from GameWorld.Start: level win and lose rules against
 * empire counts, the entity pool, quadtree placement, steering, and path finding over asteroid
 * neighbours. Objects whose constructors need the full game are made blank and their private
 * fields filled with GameWorld.Set.
 */
using System.Collections.Generic;
using System.Text;
using Eufloria;
using Jalromex.Core;
using Jalromex.Maths;
using Xunit;

namespace Tests
{
    [Collection("Game")]
    public class GameWorldTests
    {
        [Fact]
        public void LevelRulesDecideWinThenLose()
        {
            Game game = GameWorld.Start();
            ColonyGame colony = GameWorld.Blank<ColonyGame>();
            Empire player = new Empire(1);
            // Empire 1 sits at index 1, the team the win rule names.
            GameWorld.Set(colony, "mEmpires", new Empire[] { new Empire(0), player });
            game.ColonyGame = colony;

            Level level = new Level();
            level.LoadLevel(Encoding.UTF8.GetBytes("<level><win if=\"team 1 owns more 10 seedlings\"/></level>"));
            level.Create();

            // 20 seedlings is more than the rule's 10, so the next update ends the level as a win.
            player.NumSeedlings = 20;
            player.NumDysonTrees = 1;
            level.Update(0.1f);
            Assert.Equal(Level.EndResult.Win, level.Finished);

            // With no lose rule in the XML, losing every dyson tree and seedling loses.
            player.NumSeedlings = 0;
            player.NumDysonTrees = 0;
            level.Update(0.1f);
            Assert.Equal(Level.EndResult.Lose, level.Finished);
            // The colony is taken off the shared game so later tests do not see it.
            game.ColonyGame = null;
        }

        [Fact]
        public void PoolReusesRetiredEntities()
        {
            GameWorld.Start();
            // The pool holds two entities, so a third Get returns null until one is retired.
            Pool<GameEntity> pool = new Pool<GameEntity>(2);
            Attributes a = new Attributes(1, 1, 1);

            GameEntity first = pool.Get(a);
            Assert.NotNull(pool.Get(a));
            Assert.Null(pool.Get(a));

            first.Active = false;
            // Update reclaims the inactive entity, and the next Get hands back that same object.
            pool.Update(0.1f);
            Assert.Equal(1, pool.Count);
            Assert.Same(first, pool.Get(a));
        }

        [Fact]
        public void QuadTreeStoresEntitiesInTheDeepestNodeHoldingThem()
        {
            GameWorld.Start();
            QuadTree root = new QuadTree(null, 1024, new Vector2i(0, 0));
            GameEntity small = new GameEntity();
            GameEntity straddling = new GameEntity();

            QuadTree leaf = root.Store(small, new BoundingBox2D(10, 10, 20, 20));
            Assert.Same(root.Locate(new Vector2f(15, 15)), leaf);
            // 256 is two halvings of 1024; storage is expected to stop at that depth.
            Assert.Equal(256f, leaf.BoundingBox.Width);
            // This box crosses the root's midpoint at 512, so no child holds it whole and it stays
            // in the root.
            Assert.Same(root, root.Store(straddling, new BoundingBox2D(500, 500, 30, 30)));

            List<GameEntity> found = new List<GameEntity>();
            // A child's Collide sees only entries stored at or below it, so the one kept in the
            // root is missed.
            root.Child(0).Collide(new BoundingBox2D(0, 0, 50, 50), found);
            Assert.Contains(small, found);
            Assert.DoesNotContain(straddling, found);
        }

        [Fact]
        public void SteeringHeadsForTargetAndIsPushedOutOfCircles()
        {
            GameWorld.Start();
            GameEntity entity = new GameEntity();
            entity.Radius = 5;
            Steering steering = new Steering(entity);
            steering.MaxSpeed = 100;
            steering.Target = new Vector3f(0, 1000, 0);
            // 100 steps of 0.05 seconds give five seconds of travel toward a target straight up
            // the Y axis.
            for (int i = 0; i < 100; i++)
            {
                steering.Update(0.05f);
            }
            Assert.True(entity.Position.Y > 50);
            Assert.True(System.Math.Abs(entity.Position.X) < entity.Position.Y);

            entity.Position = new Vector3f(3, 0, 0);
            // The entity, radius 5, sits 3 from the centre of a radius-10 circle and should be
            // pushed out to 15, where the two just touch.
            Assert.True(steering.CollideWith(new Vector3f(0, 0, 0), 10));
            Assert.Equal(15, entity.Position.Length, 3);
        }

        static Asteroid MakeAsteroid(float x, float sendDistance)
        {
            Asteroid a = GameWorld.Blank<Asteroid>();
            // The constructor never ran, so the neighbour list that FindNeighbours fills must be
            // supplied here.
            GameWorld.Set(a, "mNeighbours", new DeferredList<Asteroid>());
            a.Position = new Vector3f(x, 0, 0);
            a.Radius = 10;
            a.SendDistance = sendDistance;
            return a;
        }

        [Fact]
        public void NetworkPathsFollowNeighboursAndSendingRange()
        {
            GameWorld.Start();
            Asteroid a = MakeAsteroid(0, 600);
            Asteroid b = MakeAsteroid(500, 100);
            Asteroid c = MakeAsteroid(1000, 600);
            List<Asteroid> all = new List<Asteroid> { a, b, c };
            foreach (Asteroid asteroid in all)
            {
                asteroid.FindNeighbours(all);
            }
            AsteroidNetwork network = new AsteroidNetwork(null);

            // c is 1000 from a, beyond a's range of 600, so the path must pass through b at 500.
            List<Asteroid> path = network.GetPathNow(a, c, false, false, 1);
            Assert.Equal(new[] { a, b, c }, path);
            Assert.DoesNotContain(c, a.Neighbours);

            // b's own range does not reach c, so a sending route is refused.
            Assert.Null(network.GetPathNow(a, c, false, true, 1));
        }
    }
}
