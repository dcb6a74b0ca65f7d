/*
 * Shows its formula on a child label at Start, raises a static event with it when passed, and then
 * turns off the colliders of all gates sharing its parent so a row counts once.
 */
using TMPro;
using System;
using UnityEngine;

public class Gate : MonoBehaviour
{
    private string gateFormula = "+1";

    public static event Action<string> OnGatePassed;

    private void Start()
    {
        GetComponentInChildren<TMP_Text>().text = gateFormula;
    }

    public void SetGateFormula(string formula)
    {
        gateFormula = formula;
    }
    
    public void PassThrough()
    {
        OnGatePassed?.Invoke(gateFormula);
        Disable();
    }

    public void Disable()
    {
        var neighbourGates = transform.parent.GetComponentsInChildren<Gate>();
        foreach (var gate in neighbourGates)
            gate.GetComponent<Collider>().enabled = false;
    }
}
