using UnityEngine;
using DG.Tweening;

public class Sequences : MonoBehaviour {
    public Transform target;
    void Start() {
        //Dotween's sequences are a good way to group different transformations into a list of actions. Sequences can house tweens,
        //join multiple tweens, start and end at specific times, etc. Sequences are also used when listening to callback events.
        var seq = DOTween.Sequence();
        //You can add tweens to the sequence with Append(), which will chain the tweens one after the first.
        seq.Append(target.DOMoveY(2, 1));
        //To start a tween at the same time as the previous tween, use the Join() method. As simple as that!
        seq.Join(target.DORotate(new Vector3(0, 135, 0), 1));
        // Append starts only after the longest of the joined tweens, here at one second.
        seq.Append(target.DOScaleY(0.2f, 1));
        //You can Insert() tweens, meaining that the tweens will start at the given time. This is useful if for example we want
        //to start a tween that will eventually last for 5 seconds, but would want to start it after 1 second.
        //By specifying true in the Duration() function, we get the sequence's total length, including loops.
        seq.Insert(0, target.DOMoveX(4, seq.Duration(true)).SetRelative());
        // Four yoyo loops play forward, backward, forward, backward, so the target ends where it
        // started.
        seq.SetLoops(4, LoopType.Yoyo);

       
    }
}
