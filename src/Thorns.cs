/*
 * HeadObject variant that keeps its one instance in the animal visuals' Thorns slot, so repeat
 * hits extend it.
 */
using UnityEngine;

public class Thorns : HeadObject
{
    protected override HeadObject GetExisting(Animal animal)
    {
        return animal.Visuals.Thorns;
    }

    protected override HeadObject AttachNew(Animal animal)
    {
        return animal.Visuals.Thorns = Instantiate(this);
    }
}
