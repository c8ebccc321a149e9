/*
 * Button handlers that forward clicks to the assigned MeasurementTool; both toggle methods switch
 * measuring mode in the same way.
 */
using UnityEngine;

public class MeasurementUI : MonoBehaviour
{
    public MeasurementTool measurementTool;

    public void OnToggleMeasureButtonClick()
    {
        measurementTool.ToggleMeasuring();
    }

    public void OnClearButtonClick()
    {
        measurementTool.ClearMeasurements();
    }

    public void ToggleMeasurement()
    {
        measurementTool.ToggleMeasuring();
    }
}
