/*
 * Helpers that replace one channel of a material's main colour while reading the other three back
 * from material.color, so only the named channel changes.
 */
using UnityEngine;

public static class MaterialExtensions
{
    public static void SetColorR(this Material material, float r)
    {
        material.color = new Color(r, material.color.g, material.color.b, material.color.a);
    }

    public static void SetColorG(this Material material, float g)
    {
        material.color = new Color(material.color.r, g, material.color.b, material.color.a);
    }

    public static void SetColorB(this Material material, float b)
    {
        material.color = new Color(material.color.r, material.color.g, b, material.color.a);
    }

    public static void SetColorA(this Material material, float a)
    {
        material.color = new Color(material.color.r, material.color.g, material.color.b, a);
    }
}
