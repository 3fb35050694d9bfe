/*
 * Moves two cubes back and forth forever with DOTween, shown two ways: a shortcut method and the
 * generic getter/setter tween.
 */
using UnityEngine;
using DG.Tweening;

public class Basics : MonoBehaviour
{
    public Transform cubeA, cubeB;

    void Start()
    {
        // Initialize DOTween (needs to be done only once)
        DOTween.Init(false, true, LogBehaviour.ErrorsOnly);

        // SetRelative makes the target an offset from the start position; -1 loops with Yoyo never
        // stop.
        cubeA.DOMove(new Vector3(-2, 2, 0), 1).SetRelative().SetLoops(-1, LoopType.Yoyo);

        DOTween.To(()=> cubeB.position, x=> cubeB.position = x, new Vector3(-2,2,0), 1).SetRelative().SetLoops(-1, LoopType.Yoyo);
    }
}
