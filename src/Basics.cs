/*
 * Configures DOTween to log only errors, then loops each cube back and forth forever between its
 * start and an offset of (-2, 2, 0), one second each way.
 */
using DG.Tweening;
using UnityEngine;

public class Basics : MonoBehaviour {
    public Transform cubeA;
    public Transform cubeB;

    void Start() {
        DOTween.Init(false, true, LogBehaviour.ErrorsOnly);

        cubeA.DOMove(new Vector3(-2, 2,   0), 1)
                        .SetRelative()
                        .SetLoops(-1, LoopType.Yoyo);
        // Same motion as cubeA, built from a getter and setter instead of the DOMove shortcut.
        DOTween.To(() => cubeB.position, x => cubeB.position = x, new Vector3(-2, 2, 0), 1)
                        .SetRelative()
                        .SetLoops(-1, LoopType.Yoyo);
    }
}
