using UnityEngine;

/// <summary>
/// Start and Update contain no code, so attaching this component changes nothing.
/// </summary>
public class BillMachineData : MonoBehaviour
{
    void Start()
    {

    }

    void Update()
    {

    }
}
