using UnityEngine;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan.Components {
    // Detaches an arrow and flies it in a straight line to its target, then removes it.
    public class ArrowShot : MonoBehaviour {
        private Vector3 from;
        private Vector3 to;
        private float duration;
        private float age;

        /// <summary>
        /// Unparents the arrow while keeping its world position, so it flies free of the shooter.
        /// The 0.02 s floor avoids dividing by zero.
        /// </summary>
        public static void Loose(Transform arrow, Vector3 to, float duration) {
            if (!arrow) return;
            arrow.SetParent(null, true);
            ArrowShot shot = arrow.gameObject.AddComponent<ArrowShot>();
            shot.from = arrow.position;
            shot.to = to;
            shot.duration = Mathf.Max(0.02f, duration);
        }

        private void Update() {
            age += Time.deltaTime;
            // Lerp clamps at 1, so the last frame sits exactly on the target before the arrow is
            // destroyed.
            transform.position = Vector3.Lerp(from, to, age / duration);
            if (age >= duration) Destroy(gameObject);
        }
    }
}
