/*
 * Finds A* paths on a hex grid whose cells live in a flat row-major array. Each cell has a weight,
 * the cost of entering it (negative means impassable), and a bit mask that searches filter against
 * the caller's mask. Neighbours come from one of two offset tables chosen by row parity, and
 * Point.Distance in steps guides the search. One Node per cell is made up front and reused, so
 * every GetPath overwrites weight and parent on those shared nodes. GetPath and GetDistance call
 * each other when the target is impassable.
 */
using UnityEngine;
using System.Collections.Generic;

public class Pathfinder {

	public class Block {
		public int mask;
		public float weight;

		public Block( float weight, int mask ) {
			this.weight = weight;
			this.mask = mask;
		}

		/// <summary>
		/// Sets bit number value, so AddMask(2) on mask 1 gives 5.
		/// </summary>
		public void AddMask( int value ) {
			mask = mask | (1 << value);
		}

		public void RemoveMask( int value ) {
			mask = mask & ~(1 << value);
		}
	}

	public struct Point {
		public int x;
		public int y;

		public Point(int x,int y) {
			this.x = x;
			this.y = y;
		}

		public override string ToString() {
			return string.Format("Point({0}x{1})",x,y);
		}

		public bool Equals( Point point ) {
			return point.x == x && point.y == y;
		}

		/// <summary>
		/// Steps between the tiles on the hex grid, whose odd rows sit half a tile back, e.g. (0,0)
		/// to (2,3) gives 3; GetPath uses it as the heuristic.
		/// </summary>
		public static int Distance( Point pointA, Point pointB ) {
			// Shifts each x back by half its row, rounding odd rows up, into axial form where the
			// hex distance is half the sum of the three cube differences.
			var x = (pointB.x - (pointB.y + (pointB.y & 1)) / 2) - (pointA.x - (pointA.y + (pointA.y & 1)) / 2);
			var y = pointB.y - pointA.y;
			return (Mathf.Abs(x) + Mathf.Abs(y) + Mathf.Abs(x + y)) / 2;
		}

		public static Point operator +(Point pointA, Point pointB) {
			return new Point(pointA.x + pointB.x, pointA.y + pointB.y);
		}

		public static Point operator -(Point pointA, Point pointB) {
			return new Point(pointA.x - pointB.x, pointA.y - pointB.y);
		}
		
	}

	public class Node {
		public Point point;
		public float weight;
		public Node parent;

		public Node(Point point, float weight, Node parent) {
			this.point = point;
			this.weight = weight;
			this.parent = parent;
		}
	}

	const int ELEMENTS = 100;
	int width = 0;
	int height = 0;
	Block[] map = null;
	Node[]  nodes = null;
	/// <summary>
	/// Offsets for odd rows: the four straight steps plus diagonals to x-1 in the rows above and
	/// below.
	/// </summary>
	readonly Point[]  offsetsLeft = new Point[] {
		new Point( -1, 0 ),
		new Point( 0, 1 ),
		new Point( 1, 0 ),
		new Point( 0, -1 ),
		new Point( -1, -1 ),
		new Point( -1, 1 ),
	};
	/// <summary>
	/// Offsets for even rows: the diagonals go to x+1 instead.
	/// </summary>
	readonly Point[] offsetsRight = new Point[] {
		new Point( -1, 0 ),
		new Point( 0, 1 ),
		new Point( 1, 0 ),
		new Point( 0, -1 ),
		new Point( 1, 1 ),
		new Point( 1, -1 ),
	};

	/// <summary>
	/// Every cell starts with the same weight and mask. With the defaults, each cell costs 1 and
	/// has bit 0 set, which the default search mask int.MaxValue matches.
	/// </summary>
	public Pathfinder( int width, int height, float weight = 1, int mask = 1 ) {
		this.width = width;
		this.height = height;
		var size = width * height;
		map = new Block[size];
		nodes = new Node[size];
		for (int i = 0; i < width; i++) {
			for (int j = 0; j < height; j++) {
				map[GetIndex(i,j)] = new Block(weight, mask);
				nodes[GetIndex(i,j)] = new Node(new Point( i, j ), 0, null);
			}
		}
	}

	/// <summary>
	/// Row-major with no bounds check; the Fast getters and GetNodeByPoint rely on callers having
	/// tested Contains.
	/// </summary>
	int GetIndex( int x, int y ) {
		return x + y * width;
	}

	public bool Contains( Point point ) {
		return point.x >= 0 && point.y >=0 && point.x < width && point.y < height;
	}

	public void SetWeight( Point point, float weight ) {
		if ( Contains(point) ) {
			map[GetIndex(point.x,point.y)].weight = weight;
		}
	}

	/// <summary>
	/// Outside the grid this reads 0, and GetMask reads int.MaxValue.
	/// </summary>
	public float GetWeight( Point point ) {
		return Contains(point) ? map[GetIndex(point.x,point.y)].weight : 0;
	}

	public void AddMask( Point point, int value ) {
		if ( Contains(point) ) {
			map[GetIndex(point.x,point.y)].AddMask(value);
		}
	}

	public void RemoveMask( Point point, int value ) {
		if ( Contains(point) ) {
			map[GetIndex(point.x,point.y)].RemoveMask(value);
		}
	}

	public int GetMask( Point point ) {
		return Contains(point) ? map[GetIndex(point.x,point.y)].mask : int.MaxValue;
	}

	/// <summary>
	/// Scales weight by 1 plus the dot product times weightRate: weight 2, from minus point (1,0),
	/// direction (1,0) gives 2 + 2*1*0.25 = 2.5.
	/// </summary>
	float GetWeightWithDirection( Point point, Point from, Vector2 direction, float weightRate = 0.25f ) {
		var weight = map[GetIndex(point.x,point.y)].weight;
		return weight + weight * Vector2.Dot(new Vector2( from.x - point.x, from.y - point.y ), direction) * weightRate;
	}

	float GetWeightFast( Point point ) {
		return map[GetIndex(point.x,point.y)].weight;
	}

	int GetMaskFast( Point point ) {
		return map[GetIndex(point.x,point.y)].mask;
	}

	Node GetNodeByPoint( Point point ) {
		return nodes[GetIndex(point.x,point.y)];
	}

	/// <summary>
	/// A neighbour counts when its weight is not negative and its mask shares a bit with mask; the
	/// row parity picks the offset table.
	/// </summary>
	List<Node> GetNodesAround( Point point, int mask = int.MaxValue ) {
		var list = new List<Node>();
		if ( Contains( point ) ) {
			var offsets = (point.y & 1) == 1 ? offsetsLeft : offsetsRight;
			for (int i = 0; i < offsets.Length; i++) {
				var neighbour = point + offsets[i];
				if ( Contains( neighbour ) ) {
					if ( GetWeightFast( neighbour ) >= 0 && (GetMaskFast(neighbour) & mask) > 0 ) {
						list.Add(GetNodeByPoint(neighbour));
					}
				}
			}
		}
		return list;
	}

	/// <summary>
	/// Same filter as GetNodesAround, but returns points rather than the shared nodes.
	/// </summary>
	public List<Point> GetPointsAround( Point point, int mask = int.MaxValue ) {
		var list = new List<Point>();
		if ( Contains( point ) ) {
			var offsets = (point.y & 1) == 1 ? offsetsLeft : offsetsRight;
			for (int i = 0; i < offsets.Length; i++) {
				var neighbour = point + offsets[i];
				if ( Contains( neighbour ) ) {
					if ( GetWeightFast( neighbour ) >= 0 && (GetMaskFast(neighbour) & mask) > 0 ) {
						list.Add(neighbour);
					}
				}
			}
		}
		return list;
	}

	/// <summary>
	/// Returns the cells from to back to from, both included, or null when to cannot be reached; if
	/// from equals to the list holds just that point.
	/// </summary>
	public List<Point> GetPath( Point from, Point to, int mask = int.MaxValue ) {
		
		if ( Contains(from) && Contains(to) ) {

			var closedList = new HashSet<Node>();
			var openList = new List<Node>();
			
			// For an impassable target, picks from itself if it touches to, else the passable
			// neighbour with the lowest GetDistance, each a full nested search over all masks.
			// This has to run before the start node is reset, since those searches overwrite the
			// shared nodes.
			if ( GetWeight(to) < 0 ) {
				var penultimatePoint = to;
				var points = GetPointsAround(to, int.MaxValue);
				var distance = float.PositiveInfinity;
				for (int i = 0; i < points.Count; i++) {
					var point = points[i];
					if ( point.Equals(from) ) {
						penultimatePoint = point;
						break;
					} else {
						var currentDistance = GetDistance( from, point );
						if ( currentDistance < distance ) {
							distance = currentDistance;
							penultimatePoint = point;
						}
					}
				}
				// No passable neighbour gives an empty list; neighbours that none reaches give null.
				if ( penultimatePoint.Equals(to) ) {
					return points.Count > 0 ? null : new List<Point>();
				} else {
					to = penultimatePoint;
				}
			}

			// Only the start is reset here; other nodes get a fresh cost and parent when first
			// opened.
			var node = GetNodeByPoint(from);
			node.weight = 0;
			node.parent = null;
			openList.Add(node);

			while ( openList.Count > 0 ) {
				// Linear scan for the open node with the lowest steps-to-target plus cost so far.
				var weight = float.MaxValue;
				for (int i = 0; i < openList.Count; i++) {
					var openNode = openList[i];
					var estimate = Point.Distance( openNode.point, to ) + openNode.weight;
					if (estimate < weight) {
						weight = estimate;
						node = openNode;
					}
				}
				if ( node != null ) {
					if ( node.point.Equals(to) ) {
						var path = new List<Point>();
						// Following parents lists the target first and the start last.
						for ( ; node != null; node = node.parent) {
							path.Add(node.point);
						}
						return path;
					} else {
						closedList.Add(node);
						openList.Remove(node);
						var nodes = GetNodesAround( node.point, mask );
						for (int i = 0; i < nodes.Count; i++) {
							var neighbour = nodes[i];
							if ( !closedList.Contains( neighbour ) ) {
								if ( openList.Contains( neighbour ) ) {
									// A step costs the weight of the cell entered, so the start
									// cell's own weight is never counted.
									var newWeight = node.weight + GetWeightFast( neighbour.point );
									if ( neighbour.weight > newWeight ) {
										neighbour.weight = newWeight;
										neighbour.parent = node;
									}
								} else {
									// Assigned outright rather than compared, because a node in
									// neither list may still hold cost and parent from an earlier
									// search.
									neighbour.weight = node.weight + GetWeightFast( neighbour.point );
									neighbour.parent = node;
									openList.Add(neighbour);
								}
							}
						}
					}
				}
			}
		}
		// Reached when either end lies outside the grid or the open list empties before reaching
		// to.
		return null;
	}

	/// <summary>
	/// Unlike the search cost, this sum includes the start cell: three cells of weight 1 give 3. No
	/// path gives infinity.
	/// </summary>
	public float GetDistance( Point pointA, Point pointB ) {
		var path = GetPath( pointA, pointB );
		if ( path != null ) {
			var distance = 0f;
			for (int i = 0; i < path.Count; i++) {
				distance += GetWeightFast( path[i] );
			}
			return distance;
		} else {
			return float.PositiveInfinity;
		}
	}
	
}
