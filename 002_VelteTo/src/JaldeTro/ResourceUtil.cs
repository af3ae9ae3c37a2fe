/*
 * Creates runtime materials from shaders loaded by path from a Resources folder, returning null
 * when the shader is missing or unsupported.
 */
using UnityEngine;

namespace JaldeTro
{
    public class ResourceUtil
    {
        public static Material CreateMaterial(string shaderResource)
        {
            Material material = null;

            Shader shader = LoadShader(shaderResource);

            if(Debug.Verify(CheckShader(shader)))
            {
                material = new Material(shader);

                // HideAndDontSave keeps the material out of the hierarchy and out of saved scenes.
                material.hideFlags = HideFlags.HideAndDontSave;
            }

            return material;
        }

        public static Shader LoadShader(string shaderResource)
        {
            // The as cast gives null when the asset is not a Shader.
            Shader shader = Resources.Load(shaderResource, typeof(Shader)) as Shader;

            return shader;
        }

        public static bool CheckShader(Shader shader)
        {
            return shader != null && shader.isSupported;
        }
    }
}
