using UnityEngine;

namespace Welderix.Util {
    public class MathUtil {
        //rotates a vector into the plane with normal n, keeping its length
        public static Vector3 RotateToPlane(Vector3 v, Vector3 n) {
            Vector3 proj = ProjectToPlane(v, n);
            // When v is (nearly) parallel to n or zero, fall back to a direction across n.
            if (proj.magnitude < .00001f) {
                proj = Vector3.Cross(n, Mathf.Abs(n.z) < .9f * n.magnitude ? Vector3.forward : Vector3.right);
            }
            return Vector3.Normalize(proj) * v.magnitude;
        }

        //performs a projection of a vector onto the plane with normal n
        public static Vector3 ProjectToPlane(Vector3 v, Vector3 n) {
            n = Vector3.Normalize(n);
            // For v (1,2,0) and n (0,2,0), n becomes (0,1,0) and the result is (1,0,0).
            return v - (Vector3.Dot(v, n) * n);
        }
    }
}
