/*
 * Serializable record of one ingredient's settings, edited through Unity's inspector and exposed
 * only through read-only properties, so code cannot change the values at runtime.
 */
using System;
using UnityEngine;

[Serializable]
public class IngredientConfig
{
    [SerializeField] private string name;
    [SerializeField] private string description;
    [SerializeField] private int limit;
    [SerializeField] private string group;
    [SerializeField] private string assetPath;
    [SerializeField] private string iconPath;

    public string Name => name;
    public string Description => description;
    public int Limit => limit;
    public string Group => group;
    public string AssetPath => assetPath;
    public string IconPath => iconPath;
}
