/*
 * Keeps up to eight lights in a static table keyed by slot 0 to 7, plus an ambient colour, and
 * copies the lights into an effect's numLights and lights parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MM25D
{
    public class Light
    {
        public Vector4 color;
        public Vector4 position;
        public float falloff;
        public float range;
    }

    public class LightsManager
    {
        public static Dictionary<byte, Light> lights = new Dictionary<byte, Light>();

        public static Vector4 ambientLight = new Vector4(1.0f, 1.0f, 1.0f, 1.0f); 

        /// <summary>
        /// Returns false for slot 8 or above; a light added at an existing slot replaces the old
        /// one.
        /// </summary>
        public static bool addLight(Light a, byte index)
        {
            if (index >= 8)
                return false;

            lights[index] = a;

            return true;
        }

        public static void setLights(Effect fx)
        {
            // numLights gets the count of stored lights, while each light is written to the
            // element matching its slot and empty slots are left as they were.
            fx.Parameters["numLights"].SetValue(lights.Count);

            for (byte i = 0; i < 8; i++)
            {
                if (lights.ContainsKey(i))
                {
                    fx.Parameters["lights"].Elements[i].StructureMembers["position"].SetValue(lights[i].position);
                    fx.Parameters["lights"].Elements[i].StructureMembers["range"].SetValue(lights[i].range);
                    fx.Parameters["lights"].Elements[i].StructureMembers["falloff"].SetValue(lights[i].falloff);
                    fx.Parameters["lights"].Elements[i].StructureMembers["color"].SetValue(lights[i].color);
                }
            }
        }
    }
}
