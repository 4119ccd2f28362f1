// Stand-in for the Unity engine (UnityEngine.NavMesh, NavMeshAgent, NavMeshObstacle, NavMeshPath, NavMeshHit): no
// navigation mesh is baked here, so the ground is open everywhere: points sample to themselves, paths are straight
// lines, and an agent walks its path at its speed on the engine's frames. Obstacles hold what is set on them.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum NavMeshPathStatus { PathComplete = 0, PathPartial = 1, PathInvalid = 2 }
    public enum NavMeshObstacleShape { Capsule = 0, Box = 1 }

    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public int mask { get; set; }
        public bool hit { get; set; }
    }

    public sealed class NavMeshPath
    {
        internal Vector3[] m_Corners = new Vector3[0];
        public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;
        public Vector3[] corners { get { return (Vector3[])m_Corners.Clone(); } }
        public void ClearCorners() { m_Corners = new Vector3[0]; status = NavMeshPathStatus.PathInvalid; }
        public override string ToString() { return "NavMeshPath(" + status + ", " + m_Corners.Length + " corners)"; }
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            // maxDistance and areaMask are ignored and the result is always true. Unity returns
            // false when no mesh point lies within maxDistance.
            hit = new NavMeshHit { position = sourcePosition, normal = Vector3.up, distance = 0f, mask = 1, hit = true };
            return true;
        }

        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            path.m_Corners = new[] { sourcePosition, targetPosition };
            path.status = NavMeshPathStatus.PathComplete;
            return true;
        }
    }

    public sealed class NavMeshAgent : Behaviour
    {
        [System.NonSerialized] NavMeshPath m_Path = new NavMeshPath();
        [System.NonSerialized] Vector3 m_Destination;
        [System.NonSerialized] bool m_HasPath;

        public float speed { get; set; } = 3.5f;
        public float stoppingDistance { get; set; }
        public bool autoBraking { get; set; } = true;
        public bool updatePosition { get; set; } = true;
        public bool isStopped { get; set; }
        public bool hasPath { get { return m_HasPath; } }
        public Vector3 velocity { get; set; }
        public float remainingDistance { get { return m_HasPath ? Vector3.Distance(transform.position, m_Destination) : 0f; } }

        public NavMeshPath path
        {
            get
            {
                var p = new NavMeshPath();
                if (m_HasPath) { p.m_Corners = new[] { transform.position, m_Destination }; p.status = NavMeshPathStatus.PathComplete; }
                return p;
            }
            set { SetPath(value); }
        }

        public bool SetDestination(Vector3 target)
        {
            if (!isActiveAndEnabled) return false;
            m_Destination = target;
            m_HasPath = true;
            m_Path.m_Corners = new[] { transform.position, target };
            m_Path.status = NavMeshPathStatus.PathComplete;
            return true;
        }

        public bool SetPath(NavMeshPath path)
        {
            if (path == null || path.m_Corners.Length == 0) { ResetPath(); return false; }
            return SetDestination(path.m_Corners[path.m_Corners.Length - 1]);
        }
        public void ResetPath() { m_HasPath = false; velocity = Vector3.zero; m_Path.ClearCorners(); }
        public bool Warp(Vector3 newPosition) { transform.position = newPosition; ResetPath(); return true; }
        public void Stop() { isStopped = true; velocity = Vector3.zero; }

        void Update()
        {
            if (!m_HasPath || isStopped) { if (isStopped) velocity = Vector3.zero; return; }
            var pos = transform.position;
            var to = m_Destination - pos;
            float dist = to.magnitude;
            if (dist <= Mathf.Max(stoppingDistance, 1e-4f))
            {
                velocity = Vector3.zero;
                if (autoBraking || dist <= 1e-4f) m_HasPath = false;
                return;
            }
            // The agent goes at full speed from its first frame and never turns. Unity's agent
            // speeds up by its acceleration and, by default, rotates toward its heading.
            float step = speed * Time.deltaTime;
            var move = step >= dist ? to : to / dist * step;
            velocity = Time.deltaTime > 0f ? move / Time.deltaTime : Vector3.zero;
            if (updatePosition) transform.position = pos + move;
        }
    }

    public sealed class NavMeshObstacle : Behaviour
    {
        public float height { get; set; } = 1f;
    }
}
