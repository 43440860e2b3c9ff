/*
 * Component that only stores project data in public fields: texture pack choice, model bounds,
 * object and group names, and floors.
 */
using UnityEngine;

public class ProjectMetaData : MonoBehaviour
{
    public string TemplateUnityVersion;
    public string AppliedTexturePack;
    public bool KeepAppliedTexturePack;
    public Bounds ModelBounds;
    public Bounds ModelRoomBounds;
    public string[] ModelGameObjects;
    public string[] AssignedGameObjectGroups;
    public float[] Floors;
}
