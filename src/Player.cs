/*
 * Routes trigger hits: a Gate is passed through, otherwise a Finish-tagged collider raises
 * OnPlayerFinish.
 */
using System;
using UnityEngine;

public class Player : MonoBehaviour
{
    public event Action OnPlayerFinish;

    private void OnTriggerEnter(Collider other)
    {
        if (other.TryGetComponent<Gate>(out var gate))
        {
            gate.PassThrough();
        }
        else if (other.CompareTag("Finish"))
        {
            OnPlayerFinish?.Invoke();
        }
    }
}
