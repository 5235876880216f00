using UnityEngine;

// Holds assets that several scenes share, such as the fonts.
public class SharedObjects : MonoBehaviour
{
    public UnityEngine.Object[] objects;
}
