using System.Collections.Generic;

namespace Core.Dungeon
{
    /// <summary>A chamber on a floor; edges are corridors between chambers.</summary>
    public sealed class FloorNode
    {
        private readonly List<FloorNode> _neighbours = new List<FloorNode>();

        /// <summary>Only the generator creates nodes — modules take the reference it hands back.</summary>
        internal FloorNode(int id)
        {
            Id = id;
        }

        public int Id { get; }
        public RoomType Type { get; internal set; }
        public IReadOnlyList<FloorNode> Neighbours => _neighbours;
        public FloorNode Parent { get; internal set; }

        /// <summary>The chambers on the shortest route from the entrance to the exit — the marker's route.</summary>
        public bool IsOnPath { get; internal set; }

        /// <summary>
        /// Unlike the other flags, this one has a public setter.
        /// </summary>
        public bool IsCleared { get; set; }
        public bool IsVisited { get; internal set; }

        /// <summary>Distance from the entrance, in corridors: 0 is the entrance itself.</summary>
        public int Layer { get; internal set; }

        /// <summary>Position on its layer — so that branches fan out instead of piling up.</summary>
        public float Row { get; internal set; }

        /// <summary>
        /// Everything but entrance and stairs is a room, the boss room included, so it needs
        /// resolving.
        /// </summary>
        public bool IsRoom => Type != RoomType.Entrance && Type != RoomType.Stairs;

        internal void Connect(FloorNode other)
        {
            // Adds both directions: corridors are undirected.
            _neighbours.Add(other);
            other._neighbours.Add(this);
        }

        public override string ToString() => $"#{Id} {Type}";
    }
}
