/*
 * Moves the object from its start position to start plus end and back again forever, with cubic
 * easing on each leg of duration seconds.
 */
using UnityEngine;
using DG.Tweening;

public class BackgroundMover : MonoBehaviour {
    public Vector3 end;
    public float duration;
    private Vector3 start;

    private void Awake() {
        start = transform.position;
        var seq = DOTween.Sequence();
        seq.Append(transform.DOMove(start + end, duration)
            .SetEase(Ease.InOutCubic));
        seq.Append(transform.DOMove(start, duration)
            .SetEase(Ease.InOutCubic));
        seq.SetLoops(-1);
    }

    private void OnDrawGizmosSelected() {
        Gizmos.color = Color.red;
        // The sphere marks the far point of the loop, relative to the current position.
        Gizmos.DrawSphere(transform.position + end, 1);

    }
}
