/*
 * Keeps at most one prop as a child: Change destroys the current prop, then instantiates the given
 * prefab under this transform at its local origin.
 */
using UnityEngine;

public class ThemeProp : MonoBehaviour
{
    public Transform CurrentProp;

    public void Change(Transform prefab)
    {
        //destroy current prop
        if (CurrentProp != null)
        {
            Destroy(CurrentProp.gameObject);
            // Cleared so that a null prefab leaves no reference to the destroyed prop.
            CurrentProp = null;
        }

        //create new prop
        if (prefab != null)
        {
            CurrentProp = UnityEngine.Object.Instantiate(prefab);
            CurrentProp.transform.parent = transform;
            CurrentProp.transform.localPosition = Vector3.zero;
        }
    }
}
