using UnityEngine;

/// <summary>
/// This is the base class for any new mod mission controller or intercessor.
/// </summary>
public abstract class ModMission : MonoBehaviour
{
    #region Methods

    /// <summary>
	/// Abstract method for preparing the overall logic of the mod mission and interface interactions with its script controller.
	/// This method has to update the Param01Mission and Param02Mission values from MissionsManager to define the progress of the mission.
	/// </summary>
    /// <param name="mission"> The Mission instance overlooking this custom mission. </param>
    /// <param name="mo"> The XML data for the mission read and stored by the MissionsManager component of the same game object with your mod script. </param>
    public abstract void PrepareBeforeMission(Mission mission, Mission.MsObj mo);

    /// <summary>
    /// This method is convenient to create a new UI for the mission, optionally on top of any other UI currently available.
    /// It is placed under the gamePanel.SubPanel.
    /// </summary>
    /// <param name="prefabUI"> The UI prefab to be instantiated by the method. </param>
    /// <param name="gamePanel"> The game panel instance in this mission. If a null value is passed as parameter, the public short access is used instead. </param>
    /// <returns> The referenced to the UI prefab instance under gamePanel.SubPanel. This way, you can access any component of the instance, not only the prefab root's. </returns>
    protected Transform CreateCustomMissionUI(GameObject prefabUI, PanelGame gamePanel = null)
    {
        if (gamePanel == null)
        {
            gamePanel = Useful.UseGamePanel;
        }
        GameObject goPrefabUI = (GameObject)Instantiate(prefabUI);
        Transform trPrefabUI = goPrefabUI.transform;
        trPrefabUI.parent = gamePanel.SubPanel.transform;
        trPrefabUI.localPosition = Vector3.zero;
        trPrefabUI.localScale = Vector3.one;
        return trPrefabUI;
    }

    #endregion Methods
}
