// The north island across the sea from the home island: bought with ISLAND-NORTH (the unlock M-01 names), its grid cells pick its objects' detail.
using UnityEngine;
using static Prefabs;

public static partial class FreeFlightScene
{
    public const string NorthIslandId = "ISLAND-NORTH";

    /// <summary>
    /// The north island, 500 m of sea off the home island's north shore: a 6 x 6 grid of 1 km
    /// cells around its origin (10.5 km north of the home airfield), a 4 km square of terrain (top
    /// at the sea level) whose 2 km radius is its zone until bought, and two grid objects: a house
    /// with a near (1 km) and a far (3 km) version at (300, -1500), and a tower whose three detail
    /// levels ObjectDetail switches ("OD") at (300, 1500).
    /// </summary>
    private static void AddNorthIsland(WorldContainer world, FollowCams cams)
    {
        GameObject go = Child(world.transform, "NorthIsland", new Vector3(0f, 0f, 10500f));
        IslandGrid island = go.AddComponent<IslandGrid>();
        island.UnlockId = NorthIslandId;
        island.SizeGridCell = 1000f;
        island.ApproxTotalRadius = 2000f;
        island.MainCamera = cams.GetComponent<Camera>();
        island.NameBaseTerrainMaterial = "NorthIsland";
        GameObject terrain = Child(go.transform, "Terrain", new Vector3(0f, -0.5f, 0f));
        terrain.layer = Useful.TerrainsLayer;
        terrain.AddComponent<BoxCollider>().size = new Vector3(4000f, 1f, 4000f);
        terrain.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Terrain")) { name = "NorthIsland" };
        island.TerrainObjects = new[] { terrain };
        AddTerrainMaterials(island.NameBaseTerrainMaterial);

        Vector3 housePos = new Vector3(300f, 0f, -1500f);
        GameObject house = Child(go.transform, "House", housePos);
        GameObject near = Child(house.transform, "HouseNear", Vector3.zero);
        GameObject far = Child(house.transform, "HouseFar", Vector3.zero);
        Vector3 towerPos = new Vector3(300f, 0f, 1500f);
        GameObject tower = Child(go.transform, "Tower", towerPos);
        ObjectDetail detail = tower.AddComponent<ObjectDetail>();
        detail.LevelsLOD = new ObjectDetail.LevelLOD[3];
        for (int i = 0; i < 3; i++)
        {
            Renderer r = Child(tower.transform, "TowerLOD" + i, Vector3.zero).AddComponent<MeshRenderer>();
            detail.LevelsLOD[i] = new ObjectDetail.LevelLOD { Renderers = new[] { r } };
        }
        island.GridObjects = new[]
        {
            new IslandGrid.GridObject { Params = "House; 1000; 3000", LODVersions = new[] { near, far }, CenterLocalPos = housePos },
            new IslandGrid.GridObject { Params = "Tower; OD", LODVersions = new[] { tower }, CenterLocalPos = towerPos },
        };
        world.Islands = Append(world.Islands, island);
    }
}
