/*
 * Holds one public flag, mouseInUse, that no shown code reads.
 */
using UnityEngine;

public class MouseManager : MonoBehaviour {
    public bool mouseInUse;
}
