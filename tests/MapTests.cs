using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class MapTests : SceneTest {
	// Rows of a map with cellSize 1 are 0.866 apart; row 2 is an even row, not shifted.
	const float ROW2 = 1.7320508f;

	static Map CreateMap() {
		Map map = World.Make<Map>("Map");
		map.width = 12;
		map.height = 12;
		return map;
	}

	static Unit CreateUnit(Vector3 position) {
		GameObject gameObject = new GameObject("Unit");
		gameObject.transform.position = position;
		Add<Movement>(gameObject);
		return Add<Unit>(gameObject);
	}

	[Fact]
	public void GetPathWalksAroundAWallAndFindsNoWayToAWalledOffCell() {
		Map map = CreateMap();
		// A wall from z -1 to 7 in the middle, and one across the whole map near its right edge.
		Obstacle wall = World.Wall(new Vector3(5, 0, 3), new Vector3(1, 1, 8));
		World.Wall(new Vector3(10, 0, 5), new Vector3(1, 1, 20));
		Vector3 from = new Vector3(2, 0, 2 * ROW2);
		Vector3 to = new Vector3(8, 0, 2 * ROW2);

		List<Vector3> path = map.GetPath(from, to);

		Assert.True(Vector3.Distance(path[path.Count - 1], to) < 0.01f);
		Assert.True(Vector3.Distance(path[0], from) < 1.01f);
		Assert.All(path, point => Assert.False(wall.Contains(point)));
		Assert.Contains(path, point => point.z > 7);
		Assert.Empty(map.GetPath(from, new Vector3(11, 0, 2 * ROW2)));
		// A wall's cell has no ground mask: no path ends in it and it is no map point.
		Assert.Empty(map.GetPath(from, new Vector3(5, 0, 2 * ROW2)));
		Assert.False(map.CheckPoint(new Vector3(5, 0, 2 * ROW2), 0.25f));
		Assert.True(map.CheckPoint(from, 0.5f));
		Assert.Equal(new Vector3(6, 0, 2 * ROW2), map.GetMapPoint(new Vector3(5.4f, 0, 2 * ROW2), 1f));

		// In a row of five cells, a blocked cell 3 whose free neighbours lie beyond blocked cell 1
		// is out of reach.
		Pathfinder row = new Pathfinder(5, 1);
		row.SetWeight(new Pathfinder.Point(1, 0), -1);
		row.SetWeight(new Pathfinder.Point(3, 0), -1);
		Assert.Equal(float.PositiveInfinity, row.GetDistance(new Pathfinder.Point(0, 0), new Pathfinder.Point(3, 0)));
	}

	[Fact]
	public void GetPathToTargetStopsAtTheFirstPointWithinRange() {
		Map map = CreateMap();
		Vector3 from = new Vector3(1, 0, 2 * ROW2);
		Vector3 target = new Vector3(10, 0, 2 * ROW2);

		List<Vector3> path = map.GetPathToTarget(from, target, 3);

		Assert.True(Utils.IsRangeLow(path[path.Count - 1], target, 3));
		Assert.All(path.GetRange(0, path.Count - 1), point => Assert.False(Utils.IsRangeLow(point, target, 3)));
		// The target's own cell is occupied: with no range the path ends beside it, where GetPath
		// ends on it.
		List<Vector3> beside = map.GetPathToTarget(from, target, 0);
		Assert.True(Mathf.Abs(Vector3.Distance(beside[beside.Count - 1], target) - 1) < 0.01f);
		List<Vector3> onto = map.GetPath(from, target);
		Assert.True(Vector3.Distance(onto[onto.Count - 1], target) < 0.01f);
	}

	[Fact]
	public void AStandingUnitIsWalkedAroundOnlyWhileItIsAStaticObstacle() {
		Map map = CreateMap();
		Vector3 from = new Vector3(1, 0, 2 * ROW2);
		Vector3 to = new Vector3(9, 0, 2 * ROW2);
		Unit unit = CreateUnit(new Vector3(5, 0, 2 * ROW2));
		unit.movement.staticObstacle = true;

		List<Vector3> around = map.GetPath(from, to);

		Assert.DoesNotContain(around, point => Vector3.Distance(point, unit.position) < 0.01f);
		Assert.True(Vector3.Distance(around[around.Count - 1], to) < 0.01f);
		// Its own cell does not hold the unit itself back.
		Assert.NotEmpty(map.GetPath(unit.position, to));

		unit.movement.staticObstacle = false;
		List<Vector3> through = map.GetPath(from, to);

		Assert.Contains(through, point => Vector3.Distance(point, unit.position) < 0.01f);
		Assert.True(through.Count < around.Count);
	}

	[Fact]
	public void ACoverShieldsFromTheObstacleSideOnly() {
		Obstacle obstacle = World.Wall(new Vector3(0, 0, 1), new Vector3(2, 1, 0.5f));
		ObstacleCover cover = World.Make<ObstacleCover>("Cover");
		cover.obstacle = obstacle;
		Vector3 inside = new Vector3(0.2f, 0, 0.1f);

		Assert.True(cover.Contains(inside));
		Assert.False(cover.Contains(new Vector3(2, 0, 0)));
		Assert.True(cover.CheckCover(inside, new Vector3(3, 0, 10)));
		Assert.False(cover.CheckCover(inside, new Vector3(3, 0, -10)));
		Assert.False(cover.CheckCover(new Vector3(2, 0, 0), new Vector3(3, 0, 10)));
		Vector3 attackPoint = cover.GetAttackPoint(new Vector3(10, 0, 10));
		Assert.True(cover.Contains(attackPoint) && attackPoint.x > 0);
	}

	[Fact]
	public void ZoneAlarmsAndKeyPointsFollowPositions() {
		Zone zone = World.Make<Zone>("Zone");
		for (int i = 0; i < 3; i++) {
			CampPoint camp = World.Make<CampPoint>("Camp" + i);
			camp.position = new Vector3(10 * i, 0, 0);
			zone.campPoints.Add(camp);
		}
		CampPoint[] camps = zone.campPoints.ToArray();

		Assert.Equal(camps[1], zone.GetClosestCampPoint(new Vector3(8, 0, 0)));
		// From a camp the next is never that camp, and one just chosen waits its turn.
		CampPoint next = zone.GetCampPoint(camps[0].position);
		Assert.NotEqual(camps[0], next);
		next.ResetProgress();
		CampPoint other = zone.GetCampPoint(camps[0].position);
		Assert.NotEqual(camps[0], other);
		Assert.NotEqual(next, other);

		Wastelander first = World.Make<Wastelander>("First");
		Wastelander second = World.Make<Wastelander>("Second");
		second.position = new Vector3(4, 0, 0);
		zone.SetAlarm(first);
		zone.SetAlarm(second);
		zone.RemoveAlarm(first);

		Assert.Equal(new List<Vector3> { second.position }, zone.GetAlarmsPoints());
	}
}
