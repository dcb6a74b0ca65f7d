// A plain stand-in for Unity's AI Navigation package (namespace Unity.AI.Navigation).
using UnityEngine;

namespace Unity.AI.Navigation
{
    public class NavMeshSurface : MonoBehaviour
    {
        /// <summary>
        /// Agents here walk straight to their destination, so there is no mesh to compute.
        /// </summary>
        public void BuildNavMesh()
        {
        }
    }
}
