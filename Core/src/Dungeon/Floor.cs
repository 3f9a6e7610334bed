using System.Collections.Generic;

namespace Core.Dungeon
{
    /// <summary>Один готовый этаж: граф комнат и найденный маршрут от входа к выходу.</summary>
    public sealed class Floor
    {
        internal Floor(int depth, int seed, List<FloorNode> nodes, FloorNode entrance, FloorNode exit, List<FloorNode> path)
        {
            Depth = depth;
            Seed = seed;
            Nodes = nodes;
            Entrance = entrance;
            Exit = exit;
            Path = path;
        }

        public int Depth { get; }

        /// <summary>Сид этого этажа: на одном и том же сохранении он даёт те же комнаты.</summary>
        public int Seed { get; }

        public IReadOnlyList<FloorNode> Nodes { get; }
        public FloorNode Entrance { get; }
        public FloorNode Exit { get; }

        /// <summary>
        /// Regular floors end in stairs; the boss floor ends in the boss room.
        /// </summary>
        public bool HasStairs => Exit.Type == RoomType.Stairs;
        public bool IsBossFloor => Exit.Type == RoomType.Boss;

        /// <summary>Маршрут от входа к выходу — его и подсвечивает маркер.</summary>
        public IReadOnlyList<FloorNode> Path { get; }

        /// <summary>На сколько слоёв этаж — от 2 (вход + выход) и больше.</summary>
        public int LayerCount
        {
            // Relies on Layer values set by the generator's layout pass.
            get
            {
                var deepest = 0;
                foreach (var node in Nodes)
                    if (node.Layer > deepest) deepest = node.Layer;
                return deepest + 1;
            }
        }

        /// <summary>Сколько шагов от <paramref name="from"/> до <paramref name="to"/>, -1 — нет пути.</summary>
        public int Distance(FloorNode from, FloorNode to)
        {
            // An unreachable target gives an empty path, hence -1; from equal to to gives 0.
            return FindPath(from, to).Count - 1;
        }

        /// <summary>Путь от одного узла до другого вдоль коридоров (BFS). Пустой — если нет.</summary>
        public List<FloorNode> FindPath(FloorNode from, FloorNode to) => ShortestPath(from, to);

        internal static List<FloorNode> ShortestPath(FloorNode from, FloorNode to)
        {
            // The start maps to null, which is what stops the walk back.
            var cameFrom = new Dictionary<FloorNode, FloorNode> { [from] = null };
            var queue = new Queue<FloorNode>();
            queue.Enqueue(from);

            while (queue.Count > 0)
            {
                var node = queue.Dequeue();
                // Breadth-first over unweighted corridors, so the first time the target is
                // dequeued it has the fewest steps.
                if (ReferenceEquals(node, to)) break;

                foreach (var next in node.Neighbours)
                {
                    if (cameFrom.ContainsKey(next)) continue;
                    cameFrom[next] = node;
                    queue.Enqueue(next);
                }
            }

            var path = new List<FloorNode>();
            // Target never reached: empty list.
            if (!cameFrom.ContainsKey(to)) return path;

            for (var node = to; node != null; node = cameFrom[node]) path.Add(node);
            path.Reverse();
            return path;
        }
    }
}
