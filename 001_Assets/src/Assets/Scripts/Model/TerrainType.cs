/*
 * Serializable bundle of ground and cliff materials and decoration prefabs that together describe
 * one terrain look.
 */
using System;
using UnityEngine;

[Serializable] public class TerrainType {
    public Material groundMaterial;
    public Material cliffMaterial;
    public GameObject[] groundDecoratorSprinkledGOs;
    public GameObject[] groundDecoratorGOs;
    public GameObject[] sideDecoratorGOs;
}
