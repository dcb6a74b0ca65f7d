// A plain stand-in for Unity's navigation agent (namespace UnityEngine.AI): an agent walks straight.
namespace UnityEngine.AI
{
    public class NavMeshAgent : MonoBehaviour
    {
        public float speed = 3.5f;
        private Vector3? destination;

        public bool SetDestination(Vector3 target)
        {
            destination = target;
            return true;
        }

        /// <summary>
        /// Moves straight toward the destination at speed and stops there.
        /// </summary>
        private void Update()
        {
            if (destination is { } target)
                transform.position = Vector3.MoveTowards(transform.position, target, speed * Time.deltaTime);
        }
    }
}
