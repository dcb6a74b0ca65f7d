/*
 * Moves a NavMesh agent toward a followed Transform, re-aiming at its current position every
 * frame, and raises a static event with itself when it enters a trigger tagged Obstacle so a
 * listener can remove it.
 */
using System;
using UnityEngine;
using UnityEngine.AI;

public class Dude : MonoBehaviour
{
    public static event Action<Dude> OnDudeHitObstacle;

    private NavMeshAgent agent;
    private Transform target;

    void Awake()
    {
        agent = GetComponent<NavMeshAgent>();
        
        if (agent == null)
            Debug.LogError("NavMeshAgent component not found on Dude.");
    }
    
    /// <summary>
    /// The destination is set at once so the agent starts moving before the next Update.
    /// </summary>
    public void SetTarget(Transform target)
    {
        this.target = target;

        if (agent != null && target != null)
            agent.SetDestination(target.position);
    }

    void Update()
    {
        if (agent != null && target != null)
            agent.SetDestination(target.position);
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Obstacle"))
            OnDudeHitObstacle?.Invoke(this);
    }
}
