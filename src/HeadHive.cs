/*
 * HeadObject variant that keeps its one instance in the animal visuals' HeadHive slot, so a repeat
 * hit extends it.
 */
using UnityEngine;

public class HeadHive : HeadObject
{
    protected override HeadObject GetExisting(Animal animal)
    {
        return animal.Visuals.HeadHive;
    }

    protected override HeadObject AttachNew(Animal animal)
    {
        return animal.Visuals.HeadHive = Instantiate(this);
    }
}
