// Stand-in for the Final IK plug-in (RootMotion.FinalIK): AimIK and LookAtIK keep their solver's target and weight;
// solving moves no bones. An AimIK without bones gets its own transform as its one bone, as a set-up rig would have
// one. AimPoser picks the pose whose direction is nearest to the asked one.
using UnityEngine;

namespace RootMotion.FinalIK
{
    public class IKSolver
    {
        public class Bone
        {
            public Transform transform;
            public float weight = 1f;
            public Bone() { }
            public Bone(Transform transform) { this.transform = transform; }
        }

        public float IKPositionWeight = 1f;
        public Vector3 IKPosition;
        public Transform target;

        public float GetIKPositionWeight() => IKPositionWeight;
        public void SetIKPositionWeight(float weight) => IKPositionWeight = Mathf.Clamp01(weight);
        public void Update()
        {
            if (target != null) IKPosition = target.position;
        }

        internal T Copy<T>() where T : IKSolver => (T)MemberwiseClone();
    }

    public class IKSolverAim : IKSolver
    {
        public Bone[] bones = new Bone[0];
        public Vector3 axis = Vector3.forward;
    }

    public class IKSolverLookAt : IKSolver { }

    public class AimIK : MonoBehaviour
    {
        public IKSolverAim solver = new IKSolverAim();
        void Awake()
        {
            if (solver.bones.Length == 0) solver.bones = new[] { new IKSolver.Bone(transform) };
        }
        // A copy owns its solver, its default bone on its own transform.
        internal override void ResetForClone(GameObject owner)
        {
            var original = transform;
            base.ResetForClone(owner);
            solver = solver.Copy<IKSolverAim>();
            if (solver.bones.Length == 1 && solver.bones[0].transform == original) solver.bones = new IKSolver.Bone[0];
        }
    }

    public class LookAtIK : MonoBehaviour
    {
        public IKSolverLookAt solver = new IKSolverLookAt();
        internal override void ResetForClone(GameObject owner)
        {
            base.ResetForClone(owner);
            solver = solver.Copy<IKSolverLookAt>();
        }
    }

    public class AimPoser : MonoBehaviour
    {
        [System.Serializable]
        public class Pose
        {
            public string name;
            public Vector3 direction = Vector3.forward;
            public float pitch = 45f;
        }

        public Pose[] poses = new Pose[0];

        public Pose GetPose(Vector3 localDirection)
        {
            Pose best = null;
            float bestAngle = float.MaxValue;
            foreach (var p in poses)
            {
                float a = Vector3.Angle(p.direction, localDirection);
                if (a < bestAngle) { bestAngle = a; best = p; }
            }
            return best;
        }

        public void SetPoseActive(Pose pose) { }
    }
}
