using UnityEngine;

/// <summary>
/// Sits on a drawn zone of LiraTableImporter: keeps the zone's data, takes the importer's opacity
/// and, when clicked, shows the zone in the importer's info text.
/// </summary>
public class ZoneMarker : MonoBehaviour
{
    public RebarZoneData Data;
    public LiraTableImporter Owner;
    public Material ZoneMaterial;

    public void ApplyOpacity()
    {
        if (Owner != null)
            Owner.ApplyOpacityToRenderer(GetComponent<Renderer>(), ZoneMaterial);
    }

    private void OnMouseDown()
    {
        if (Owner != null)
            Owner.SelectZone(this);
    }
}
