// Stands in for the Unity engine's LayerMask: a bit mask of layers, and the project's layer table (the
// engine's built-in layers, then the layers the game names, from 8 up).
namespace UnityEngine
{
    public struct LayerMask
    {
        /// <summary>
        /// The layer names are a fixed table here, not read from the project's tag and layer
        /// settings as in Unity; slots with no name (3, 6, 7 and 21 to 31) hold null, so
        /// NameToLayer and GetMask skip them.
        /// </summary>
        static readonly string[] s_Names = BuildNames();

        int m_Mask;

        static string[] BuildNames()
        {
            string[] names = new string[32];
            names[0] = "Default";
            names[1] = "TransparentFX";
            names[2] = "Ignore Raycast";
            names[4] = "Water";
            names[5] = "UI";
            string[] game =
            {
                "Terrains", "Runway", "Structures", "Aircraft", "Vehicles", "Persons", "ProxyColliders",
                "ProxyCollPersOnly", "CargoItems", "Wrecks", "NearRender", "FarRender", "IgnoreControllables"
            };
            for (int i = 0; i < game.Length; i++)
            {
                names[8 + i] = game[i];
            }
            return names;
        }

        public int value
        {
            get { return m_Mask; }
            set { m_Mask = value; }
        }

        public static implicit operator int(LayerMask mask)
        {
            return mask.m_Mask;
        }

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask mask;
            mask.m_Mask = intVal;
            return mask;
        }

        // -1 for a name not in the table.
        public static int NameToLayer(string layerName)
        {
            for (int i = 0; i < s_Names.Length; i++)
            {
                if (s_Names[i] != null && s_Names[i] == layerName)
                {
                    return i;
                }
            }
            return -1;
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames)
            {
                int layer = NameToLayer(n);
                if (layer != -1)
                {
                    mask |= 1 << layer;
                }
            }
            return mask;
        }
    }
}
