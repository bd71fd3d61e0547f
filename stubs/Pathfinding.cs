// Stand-in for the pathfinding library that the hunters use: no graph exists here, so a path is the
// straight line and AIPath walks its object straight toward its target.
using UnityEngine;

namespace Pathfinding
{
	public delegate void OnPathDelegate(Path p);

	public class Path
	{
		public Path next;
		public bool error;
	}

	public class Seeker : MonoBehaviour
	{
		public Path StartPath(Vector3 start, Vector3 end, OnPathDelegate callback)
		{
			Path path = new Path();
			callback(path);
			return path;
		}
	}

	public class AIPath : MonoBehaviour
	{
		public bool canMove = true;
		public Transform target;
		public float speed = 3;

		void Update()
		{
			if (!canMove || target == null) return;
			Vector3 way = target.position - transform.position;
			float step = speed * Time.deltaTime;
			transform.position = way.magnitude <= step ? target.position : transform.position + way.normalized * step;
		}
	}
}

namespace Pathfinding.Util
{
	public struct Guid
	{
		System.Guid value;
		public static Guid NewGuid() { return new Guid { value = System.Guid.NewGuid() }; }
		public override string ToString() { return value.ToString(); }
	}
}
