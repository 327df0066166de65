/*
 * Spawns an asteroid at one of three spawn points on each timer tick while a regular level is
 * playing. The chosen point narrows the asteroid's horizontal speed so that side spawns never
 * drift outward. A counter turns every seventh asteroid into a mystery one while the triple gun is
 * inactive. The node also recentres itself horizontally whenever the viewport is resized.
 */
using Godot;
using System;
using AsteroShoot.Scenes.Singletons;
using Object = Godot.Object;

namespace AsteroShoot.Scenes.Asteroids
{
    public class AsteroidSpawn : Node2D
    {
        // SPAWN POINTS
        private Position2D LeftSpawn;
        private Position2D CenterSpawn;
        private Position2D RightSpawn;

        // TIMER
        private Timer SpawnTimer;
        private const int PowerUpEachAsteroid = 7;
        private int Counter;

        public override void _Ready()
        {
            SetNodes();
            SetTimer();
            SetPosition();
        }

        private void SetTimer()
        {
            SpawnTimer = GetNode<Timer>("Timer");
            SpawnTimer.WaitTime = Globals.AsteroidSpawnTimeSeconds;
            SpawnTimer.Start();
            SpawnTimer.Connect("timeout", this, nameof(OnSpawnTime));
        }

        private void OnSpawnTime()
        {
            // Ticks during a boss fight or outside play are ignored, and the timer keeps running.
            if (Globals.IsBossFight || !Globals.IsGamePlaying) return;
            var randomSpawn = new Random().Next(0, 3);
            var position = new Vector2(0, 0);
            // Starts as {0, 0}, which the centre case keeps, so centre asteroids fall straight
            // down instead of using the asteroid's default {-1, 1}. Left spawns get 0 to 1 and
            // right spawns -1 to 0.
            int[] randomVelocity = new int[2];
            switch (randomSpawn)
            {
                case 0:
                    position = LeftSpawn.Position;
                    randomVelocity = new[] {0, 1};
                    break;
                case 1:
                    position = CenterSpawn.Position;
                    break;
                case 2:
                    position = RightSpawn.Position;
                    randomVelocity = new[] {-1, 0};
                    break;
            }

            var asteroidInstance = (Asteroid) Globals.AsteroidScene.Instance();
            asteroidInstance.Position = position;
            asteroidInstance.RandomXVelocity = randomVelocity;
            // The counter only advances while the triple gun is off, so triple-gun time pauses it
            // rather than clearing it.
            if (!Globals.TripleGun) Counter++;
            if (Counter >= PowerUpEachAsteroid && !Globals.TripleGun)
            {
                asteroidInstance.IsMysteryAsteroid = true;
                Counter = 0;
            }

            // Both fields are set before the asteroid enters the tree, because its _Ready reads
            // them.
            CallDeferred(nameof(AddChildDeferred), asteroidInstance);
        }
        
        private void AddChildDeferred(Node child)
        {
            AddChild(child);
        }
        
        private void SetNodes()
        {
            LeftSpawn = GetNode<Position2D>("LeftSpawn");
            CenterSpawn = GetNode<Position2D>("CenterSpawn");
            RightSpawn = GetNode<Position2D>("RightSpawn");
        }

        private void SetPosition()
        {
            var viewport = GetViewport();
            // Guarded because SetPosition runs again from OnScreenChanged on every resize.
            if (!viewport.IsConnected("size_changed", this, nameof(OnScreenChanged)))
            {
                viewport.Connect("size_changed", this, nameof(OnScreenChanged));
            }

            // With a 1080-wide viewport x is 540. At 1440 wide, the extra 360 pixels move it left
            // by 180, to 360.
            var viewScreen = GetViewportRect().Size.x - 1080;
            Position = new Vector2(540 - (viewScreen / 2), Position.y);
        }

        private void OnScreenChanged()
        {
            SetPosition();
        }
    }
}
