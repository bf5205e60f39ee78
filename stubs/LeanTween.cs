// A small working replacement for LeanTween, the tween library: linear move and scale, run by a hidden object.
using System;
using System.Collections.Generic;
using UnityEngine;

public class LTDescr
{
    internal GameObject target;
    internal bool scale;
    internal Vector3 from, to;
    internal float time, delay, passed;
    internal Action onComplete;
    public LTDescr setDelay(float delay) { this.delay = delay; return this; }
    public LTDescr setOnComplete(Action onComplete) { this.onComplete = onComplete; return this; }
}

public class LeanTween : MonoBehaviour
{
    static readonly List<LTDescr> tweens = new List<LTDescr>();
    static LeanTween runner;

    public static LTDescr move(GameObject gameObject, Vector3 to, float time) => Add(new LTDescr { target = gameObject, to = to, time = time });
    public static LTDescr scale(GameObject gameObject, Vector3 to, float time) => Add(new LTDescr { target = gameObject, to = to, time = time, scale = true });

    static LTDescr Add(LTDescr tween)
    {
        if (runner == null)
        {
            runner = new GameObject("~LeanTween").AddComponent<LeanTween>();
            DontDestroyOnLoad(runner.gameObject);
        }
        tweens.Add(tween);
        return tween;
    }

    void Update()
    {
        foreach (var tween in tweens.ToArray())
        {
            if (tween.target == null) { tweens.Remove(tween); continue; }
            if ((tween.delay -= Time.deltaTime) > 0) continue;
            var t = tween.target.transform;
            if (tween.passed == 0) tween.from = tween.scale ? t.localScale : t.position;
            var done = (tween.passed += Time.deltaTime) >= tween.time;
            var value = done ? tween.to : tween.from + (tween.to - tween.from) * (tween.passed / tween.time);
            if (tween.scale) t.localScale = value; else t.position = value;
            if (done) { tweens.Remove(tween); tween.onComplete?.Invoke(); }
        }
    }
}
