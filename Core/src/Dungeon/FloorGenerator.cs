/*
 * Builds dungeon floors from a seed. Generate chooses by depth: below BossDepth it retries a loop
 * that grows a random tree, picks a stairs node far enough from the entrance, and assigns weighted
 * room types; at BossDepth or deeper it stamps a fixed entrance-and-boss pair. Both routes end in
 * Finish, which marks the shortest entrance-to-exit route and lays nodes out in layers by BFS
 * distance. A regular floor draws every choice from one Random in a fixed order, so a given seed
 * yields the same floor only while that order of draws stays the same.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Core.Dungeon
{
    /// <summary>
    /// Generates one floor: a tree of rooms from the entrance to the
    /// stairs, with the route already marked out. And the boss bedroom, which
    /// stamps its own two-node floor instead.
    /// </summary>
    public sealed class FloorGenerator
    {
        /// <summary>Validates the settings and keeps them.</summary>
        public FloorGenerator(FloorGenerationSettings settings)
        {
            // Throwing here stops inconsistent settings from reaching Generate, where they would
            // only surface as failed attempts.
            settings.Validate();
            _settings = settings;
        }

        private readonly FloorGenerationSettings _settings;

        public int BossDepth => _settings.BossDepth;

        /// <summary>
        /// A stable seed for a floor: same run, same depth — same floor.
        /// </summary>
        public static int FloorSeed(int runSeed, int depth)
        {
            // Multiplication binds tighter than ^, so this XORs the two products; in the default
            // unchecked context large products wrap instead of throwing.
            return runSeed * 73856093 ^ depth * 19349663;
        }

        public Floor Generate(int depth, int seed)
        {
            if (depth < 1) throw new ArgumentOutOfRangeException(nameof(depth), "Глубина начинается с 1.");

            // With BossDepth 5, depths 1 to 4 are procedural and depth 5 or any deeper depth is
            // the two-node boss floor.
            return depth < _settings.BossDepth
                ? GenerateRegularFloor(depth, seed)
                : GenerateBossFloor(depth, seed);
        }

        private Floor GenerateRegularFloor(int depth, int seed)
        {
            var random = new Random(seed);

            // Every attempt keeps drawing from the same Random, so a retry builds a different
            // tree, and the whole sequence is still fixed by the seed.
            for (var attempt = 0; attempt < _settings.MaxAttempts; attempt++)
            {
                // Next excludes its upper bound, so the room count falls in MinRooms..MaxRooms;
                // the +2 adds the entrance and stairs nodes. With the defaults that gives 4 to 6
                // nodes.
                var nodes = BuildRandomTree(random.Next(_settings.MinRooms, _settings.MaxRooms + 1) + 2, random);
                var entrance = nodes[0];
                var distances = DistancesFrom(entrance);

                // A shallow tree can have no node far enough away. For example, a star with every
                // node attached to the entrance puts them all at distance 1, which fails a
                // MinStairsDistance of 2 and forces a retry.
                var candidates = nodes.Where(n => distances[n] >= _settings.MinStairsDistance).ToList();
                if (candidates.Count == 0) continue;

                var stairs = candidates[random.Next(candidates.Count)];
                entrance.Type = RoomType.Entrance;
                stairs.Type = RoomType.Stairs;

                // Validation guarantees MinRooms is at least 1, so this list is never empty and
                // the random index used for the forced fight stays in range.
                var rooms = nodes.Where(n => !ReferenceEquals(n, entrance) && !ReferenceEquals(n, stairs)).ToList();
                var counts = new Dictionary<RoomType, int>();
                foreach (var node in rooms)
                {
                    node.Type = PickRoomType(random, counts);
                    // Counts grow after each pick, so the Max* caps take effect for the rooms that
                    // follow.
                    counts[node.Type] = counts.TryGetValue(node.Type, out var have) ? have + 1 : 1;
                }

                // На каждом этаже хотя бы один бой.
                if (rooms.All(n => n.Type != RoomType.Fight)) rooms[random.Next(rooms.Count)].Type = RoomType.Fight;

                return Finish(depth, seed, nodes, entrance, stairs);
            }

            // If MaxAttempts is zero or negative, the loop never runs and this throws at once.
            throw new InvalidOperationException($"Не удалось сгенерировать этаж за {_settings.MaxAttempts} попыток (seed {seed}). Проверь настройки.");
        }

        private static List<FloorNode> BuildRandomTree(int count, Random random)
        {
            var nodes = new List<FloorNode> { new FloorNode(0) };
            for (var i = 1; i < count; i++)
            {
                var node = new FloorNode(i);
                // Attaching each new node to a uniformly chosen earlier node gives a connected
                // tree with count−1 corridors. Node ids equal list positions, and node 0 has no
                // Parent.
                var parent = nodes[random.Next(nodes.Count)];
                node.Parent = parent;
                parent.Connect(node);
                nodes.Add(node);
            }
            return nodes;
        }

        private RoomType PickRoomType(Random random, Dictionary<RoomType, int> counts)
        {
            var fight = _settings.FightWeight;
            // A type that has reached its cap gets weight 0 and cannot come up; Fight keeps its
            // weight regardless of caps.
            var chest = Allowed(RoomType.Chest, _settings.MaxChests, counts) ? _settings.ChestWeight : 0;
            var rest = Allowed(RoomType.Rest, _settings.MaxRests, counts) ? _settings.RestWeight : 0;
            var trap = Allowed(RoomType.Trap, _settings.MaxTraps, counts) ? _settings.TrapWeight : 0;

            var total = fight + chest + rest + trap;
            if (total <= 0) return RoomType.Fight;

            // With weights 50/20/15/15, rolls 0–49 give Fight, 50–69 Chest, 70–84 Rest and 85–99
            // Trap. If chests are capped, the total is 80, and Rest takes 50–64 while Trap takes
            // 65–79.
            var roll = random.Next(total);
            if ((roll -= fight) < 0) return RoomType.Fight;
            if ((roll -= chest) < 0) return RoomType.Chest;
            if ((roll -= rest) < 0) return RoomType.Rest;
            return RoomType.Trap;
        }

        private static bool Allowed(RoomType type, int max, Dictionary<RoomType, int> counts)
        {
            // A negative max means no cap, and 0 forbids the type outright.
            return max < 0 || (counts.TryGetValue(type, out var have) ? have : 0) < max;
        }

        /// <summary>Этаж босса — две комнаты, не процедурный этаж.</summary>
        private static Floor GenerateBossFloor(int depth, int seed)
        {
            const int entranceId = 0;
            const int bossRoomId = 1;

            // The boss floor uses no randomness; the seed is only stored on the Floor.
            var entrance = new FloorNode(entranceId) { Type = RoomType.Entrance };
            var bossRoom = new FloorNode(bossRoomId) { Type = RoomType.Boss, Parent = entrance };
            entrance.Connect(bossRoom);

            return Finish(depth, seed, new List<FloorNode> { entrance, bossRoom }, entrance, bossRoom);
        }

        private static Floor Finish(int depth, int seed, List<FloorNode> nodes, FloorNode entrance, FloorNode exit)
        {
            var path = Floor.ShortestPath(entrance, exit);
            // Layout runs after the Floor exists because it reads the floor's Nodes and Entrance.
            foreach (var node in path) node.IsOnPath = true;

            var floor = new Floor(depth, seed, nodes, entrance, exit, path);
            Layout(floor);
            return floor;
        }

        /// <summary>
        /// Слои — по расстоянию от очага; ряд — чтобы соседи на слое не слиплись.
        /// Узлы слоя упорядочены по ряду родителя, чтобы ветки не перекрещивались.
        /// </summary>
        private static void Layout(Floor floor)
        {
            var distances = DistancesFrom(floor.Entrance);
            foreach (var node in floor.Nodes) node.Layer = distances[node];

            var order = new Dictionary<FloorNode, int>();
            // Layers are handled from shallowest to deepest. In a tree a parent sits one layer up,
            // so its index is already in order when its children are sorted. The entrance has no
            // parent and sorts as 0.
            foreach (var layer in floor.Nodes.GroupBy(n => n.Layer).OrderBy(g => g.Key))
            {
                var row = layer.OrderBy(n => n.Parent != null && order.TryGetValue(n.Parent, out var parentRow) ? parentRow : 0)
                    .ThenBy(n => n.Id).ToList();
                for (var i = 0; i < row.Count; i++)
                {
                    order[row[i]] = i;
                    // Row centres each layer on zero: three nodes get −1, 0 and 1, and two get
                    // −0.5 and 0.5. The order map keeps the integer index instead.
                    row[i].Row = i - (row.Count - 1) * 0.5f;
                }
            }
        }

        /// <summary>
        /// This BFS includes only nodes reachable from start. The floors here are connected, so
        /// lookups of any node in the result succeed.
        /// </summary>
        private static Dictionary<FloorNode, int> DistancesFrom(FloorNode start)
        {
            var distances = new Dictionary<FloorNode, int> { [start] = 0 };
            var queue = new Queue<FloorNode>();
            queue.Enqueue(start);

            while (queue.Count > 0)
            {
                var node = queue.Dequeue();
                foreach (var next in node.Neighbours)
                {
                    if (distances.ContainsKey(next)) continue;
                    distances[next] = distances[node] + 1;
                    queue.Enqueue(next);
                }
            }
            return distances;
        }
    }
}
