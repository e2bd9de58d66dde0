// Stand-in for Stan's Assets' SA_iTween (SA.Common.Animation), written from the callers in src/; it runs on the DOTween stand-in.
using DG.Tweening;
using UnityEngine;

namespace SA.Common.Animation
{
    public class SA_iTween
    {
        sealed class Key
        {
            public string method;
            public Vector3 amount;
            public float time;
        }

        public static void ShakePosition(GameObject target, Vector3 amount, float time)
        {
            Run(target, "shake", amount, time, () => target.transform.DOShakePosition(time, amount));
        }

        public static void MoveBy(GameObject target, Vector3 amount, float time)
        {
            Transform tr = target.transform;
            Run(target, "move", amount, time, () =>
            {
                Vector3 end = tr.localPosition + tr.localRotation * amount;
                return tr.DOLocalMove(end, time).SetEase(Ease.OutExpo);
            });
        }

        public static void PunchPosition(GameObject target, Vector3 amount, float time)
        {
            Run(target, "punchposition", amount, time, () => target.transform.DOPunchPosition(amount, time));
        }

        public static void PunchScale(GameObject target, Vector3 amount, float time)
        {
            Run(target, "punchscale", amount, time, () => target.transform.DOPunchScale(amount, time));
        }

        public static void ScaleTo(GameObject target, Vector3 scale, float time)
        {
            Run(target, "scale", scale, time, () => target.transform.DOScale(scale, time).SetEase(Ease.OutExpo));
        }

        // Stops the running SA_iTween tweens of the object where they are.
        public static void Stop(GameObject target)
        {
            foreach (var t in DOTween.Find(t => ReferenceEquals(t.target, target) && t.id is Key))
                t.Kill(false);
        }

        // As iTween does: an identical tween already running on the object wins; a different one of the same kind is replaced.
        static void Run(GameObject target, string method, Vector3 amount, float time, System.Func<Tweener> make)
        {
            foreach (var t in DOTween.Find(t => ReferenceEquals(t.target, target) && t.id is Key k && k.method == method))
            {
                var k = (Key)t.id;
                if (k.amount == amount && k.time == time)
                    return;
                t.Kill(false);
            }
            Tweener tween = make();
            tween.target = target;
            tween.id = new Key { method = method, amount = amount, time = time };
        }
    }
}
