// Stands in for BruTile's TileIndex and BruTile.Cache.IPersistentCache<T>, as 006 WmsDienst's in-memory tile cache
// (ArbeitsspeicherZwischenspeicher) implements the cache and keys it by tile index. TileIndex is a value with
// equality, so it serves as a dictionary key.
using System;

namespace BruTile
{
	public readonly struct TileIndex : IEquatable<TileIndex>
	{
		public TileIndex(int col, int row, int level)
		{
			Col = col;
			Row = row;
			Level = level;
		}

		public int Col { get; }
		public int Row { get; }
		public int Level { get; }

		public bool Equals(TileIndex other) => Col == other.Col && Row == other.Row && Level == other.Level;

		public override bool Equals(object obj) => obj is TileIndex other && Equals(other);

		public override int GetHashCode() => HashCode.Combine(Col, Row, Level);
	}
}

namespace BruTile.Cache
{
	public interface IPersistentCache<T>
	{
		void Add(TileIndex index, T tile);
		void Remove(TileIndex index);
		T Find(TileIndex index);
	}
}
