using UnityEngine;

/// <summary>
/// The object JsonFxDemo writes to JSON and reads back.
/// </summary>
public class TestClass
{
    public Vector3 vec;
}
