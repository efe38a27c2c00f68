/*
 * Empty PropertyAttribute marker that carries no settings.
 */
using UnityEngine;

public class EnumFlagsAttribute : PropertyAttribute
{
    public EnumFlagsAttribute() {
    }
}
