/*
 * Shakes the object's Z rotation endlessly from Start, one shake per duration seconds.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;


public class Wiggle : MonoBehaviour {
    public float duration;
    public void Start() {
        transform.DOShakeRotation(duration, new Vector3(0, 0, 15), 1, 30, false)
            .SetLoops(-1);
    }
}
