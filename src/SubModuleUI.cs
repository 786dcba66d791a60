using UnityEngine;

public class SubModuleUI : MonoBehaviour
{
    /// <summary>
    /// Shown while linked to a vehicle that is not destroyed.
    /// </summary>
    public GameObject[] UIContainers;

    private ModuleVehicleUI parentModule;

    private bool shown;

    public void SubLinkTo(ModuleVehicleUI parent, bool link)
    {
        parentModule = link ? parent : null;
        Show(link && parent.VehiclePhys != null, true);
    }

    /// <summary>
    /// Called from ModuleVehicleUI.UpdateUI: hides the sub-panel once the linked vehicle is lost
    /// or destroyed.
    /// </summary>
    public void UpdateUI()
    {
        if (parentModule == null)
        {
            return;
        }

        VehiclePhysics vehicle = parentModule.VehiclePhys;
        Show(vehicle != null && !vehicle.IsBodyDestroyed, false);
    }

    private void Show(bool show, bool force)
    {
        if (shown == show && !force)
        {
            return;
        }
        shown = show;
        foreach (GameObject container in UIContainers)
        {
            container.SetActive(show);
        }
    }
}
