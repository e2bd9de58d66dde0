// Stand-in for DOTween's shortcut extensions (DG.Tweening: Transform, RectTransform, UI, paths), written from the callers in src/.
using System;
using System.Collections.Generic;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening.Plugins.Options
{
    internal struct PathOptions
    {
        public PathType type;
        public PathMode mode;
        public int resolution;
    }

    // A path through the waypoints, walked at constant speed.
    internal sealed class PathData
    {
        readonly List<Vector3> points = new List<Vector3>();
        readonly List<float> lengths = new List<float>();

        public PathData(Vector3 start, Vector3[] waypoints, PathOptions options)
        {
            var p = new List<Vector3> { start };
            p.AddRange(waypoints);
            int res = Math.Max(1, options.resolution);
            points.Add(start);
            for (int i = 0; i + 1 < p.Count; i++)
            {
                if (options.type == PathType.Linear)
                {
                    points.Add(p[i + 1]);
                    continue;
                }
                Vector3 a = i > 0 ? p[i - 1] : p[0] + (p[0] - p[1]);
                Vector3 d = i + 2 < p.Count ? p[i + 2] : p[i + 1] + (p[i + 1] - p[i]);
                for (int s = 1; s <= res; s++)
                    points.Add(CatmullRom(a, p[i], p[i + 1], d, (float)s / res));
            }
            float total = 0f;
            lengths.Add(0f);
            for (int i = 1; i < points.Count; i++)
            {
                total += Vector3.Distance(points[i - 1], points[i]);
                lengths.Add(total);
            }
        }

        static Vector3 CatmullRom(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            float t2 = t * t, t3 = t2 * t;
            return ((p1 * 2f) + (p2 - p0) * t + (p0 * 2f - p1 * 5f + p2 * 4f - p3) * t2 + (p1 * 3f - p0 - p2 * 3f + p3) * t3) * 0.5f;
        }

        public Vector3 Evaluate(float t)
        {
            float total = lengths[lengths.Count - 1];
            if (total <= 0f || t <= 0f)
                return t >= 1f ? points[points.Count - 1] : points[0];
            float d = Mathf.Min(t, 1f) * total;
            for (int i = 1; i < lengths.Count; i++)
            {
                if (d <= lengths[i])
                {
                    float seg = lengths[i] - lengths[i - 1];
                    return Vector3.LerpUnclamped(points[i - 1], points[i], seg > 0f ? (d - lengths[i - 1]) / seg : 1f);
                }
            }
            return points[points.Count - 1];
        }
    }
}

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        /// <summary>
        /// A fixed seed makes shake offsets repeat from run to run for the same call order, unlike
        /// DOTween, which draws them from Unity's random generator.
        /// </summary>
        static readonly System.Random seeds = new System.Random(7);

        static T On<T>(this T t, object target) where T : Tween
        {
            t.target = target;
            return t;
        }

        static Vector3 Snap(Vector3 v, bool snapping)
        {
            return snapping ? new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z)) : v;
        }

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return DOTween.To(() => target.position, v => target.position = Snap(v, snapping), endValue, duration).On(target);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return DOTween.To(() => target.localPosition, v => target.localPosition = Snap(v, snapping), endValue, duration).On(target);
        }

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            // mode is ignored in this stub, which always slerps quaternions toward
            // Euler(endValue); DOTween tweens the Euler angles, and its RotateMode also has
            // FastBeyond360 and axis-add modes.
            return DOTween.To(() => target.rotation, q => target.rotation = q, Quaternion.Euler(endValue), duration).On(target);
        }

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return DOTween.To(() => target.localRotation, q => target.localRotation = q, Quaternion.Euler(endValue), duration).On(target);
        }

        public static Tweener DOLocalRotateQuaternion(this Transform target, Quaternion endValue, float duration)
        {
            return DOTween.To(() => target.localRotation, q => target.localRotation = q, endValue, duration).On(target);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return DOTween.To(() => target.localScale, v => target.localScale = v, endValue, duration).On(target);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        // Walks from the current local position through the waypoints.
        public static Tweener DOLocalPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear,
            PathMode pathMode = PathMode.Full3D, int resolution = 10, Color? gizmoColor = null)
        {
            // pathMode and gizmoColor have no effect in this stub; in DOTween gizmoColor tints the
            // path drawn in the editor and pathMode guides look-ahead orientation.
            var options = new PathOptions { type = pathType, mode = pathMode, resolution = resolution };
            PathData data = null;
            var t = new TweenerCore<Vector3>(() => target.localPosition, v => target.localPosition = v, Vector3.zero, duration, (s, e, p) =>
            {
                if (data == null)
                    data = new PathData(s, path ?? new Vector3[0], options);
                return data.Evaluate(p);
            });
            return DOTween.Register(t).On(target);
        }

        // Oscillates around the start and comes back to it.
        public static Tweener DOPunchPosition(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            // DOTween's DOPunchPosition also takes a snapping flag, which this stub lacks.
            return Punch(() => target.localPosition, v => target.localPosition = v, punch, duration, vibrato, elasticity).On(target);
        }

        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            return Punch(() => target.localScale, v => target.localScale = v, punch, duration, vibrato, elasticity).On(target);
        }

        static Tweener Punch(Core.DOGetter<Vector3> getter, Core.DOSetter<Vector3> setter, Vector3 punch, float duration, int vibrato, float elasticity)
        {
            var t = new TweenerCore<Vector3>(getter, setter, punch, duration, (s, e, p) =>
            {
                if (p >= 1f)
                    return s;
                float wave = Mathf.Sin(p * Mathf.PI * Math.Max(1, vibrato));
                if (wave < 0f)
                    wave *= elasticity;
                return s + e * (wave * (1f - p));
            });
            t.ease = Ease.Linear;
            return DOTween.Register(t);
        }

        // Random jitter (seeded) that fades out and ends at the start position.
        public static Tweener DOShakePosition(this Transform target, float duration, Vector3 strength, int vibrato = 10)
        {
            // Unlike DOTween's DOShakePosition, there is no randomness, snapping or fadeOut
            // argument here: the jitter always fades to zero by the end.
            int seed = seeds.Next();
            int steps = Math.Max(2, (int)Math.Round(vibrato * duration));
            Func<int, Vector3> at = k =>
            {
                if (k <= 0 || k >= steps)
                    return Vector3.zero;
                var r = new System.Random(seed + k * 7919);
                return new Vector3(strength.x * (float)(r.NextDouble() * 2 - 1), strength.y * (float)(r.NextDouble() * 2 - 1), strength.z * (float)(r.NextDouble() * 2 - 1));
            };
            var t = new TweenerCore<Vector3>(() => target.localPosition, v => target.localPosition = v, strength, duration, (s, e, p) =>
            {
                if (p >= 1f)
                    return s;
                float f = Mathf.Max(0f, p) * steps;
                int k = (int)f;
                return s + Vector3.LerpUnclamped(at(k), at(k + 1), f - k) * (1f - p);
            });
            t.ease = Ease.Linear;
            return DOTween.Register(t).On(target);
        }

        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            return DOTween.To(() => target.anchoredPosition.x, x =>
            {
                Vector2 p = target.anchoredPosition;
                p.x = snapping ? Mathf.Round(x) : x;
                target.anchoredPosition = p;
            }, endValue, duration).On(target);
        }

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            return DOTween.To(() => target.anchoredPosition.y, y =>
            {
                Vector2 p = target.anchoredPosition;
                p.y = snapping ? Mathf.Round(y) : y;
                target.anchoredPosition = p;
            }, endValue, duration).On(target);
        }

        public static Tweener DOColor(this Graphic target, Color endValue, float duration)
        {
            return DOTween.To(() => target.color, c => target.color = c, endValue, duration).On(target);
        }

        // Tweens the alpha only, so a colour tween running at the same time keeps its channels.
        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            return DOTween.To(() => target.color.a, a =>
            {
                Color c = target.color;
                c.a = a;
                target.color = c;
            }, endValue, duration).On(target);
        }

        public static Tweener DOFillAmount(this Image target, float endValue, float duration)
        {
            return DOTween.To(() => target.fillAmount, v => target.fillAmount = v, Mathf.Clamp01(endValue), duration).On(target);
        }

        // Types the new text in character by character over the old one.
        public static Tweener DOText(this Text target, string endValue, float duration)
        {
            var t = new TweenerCore<string>(() => target.text ?? string.Empty, s => target.text = s, endValue ?? string.Empty, duration, (s, e, p) =>
            {
                if (p >= 1f)
                    return e;
                int n = Mathf.Clamp((int)Math.Round(e.Length * p), 0, e.Length);
                return e.Substring(0, n) + (s.Length > n ? s.Substring(n) : string.Empty);
            });
            return DOTween.Register(t).On(target);
        }

        // Kills the tweens whose target is this component; returns how many.
        public static int DOKill(this Component target, bool complete = false)
        {
            var list = DOTween.Find(t => ReferenceEquals(t.target, target));
            foreach (var t in list)
                t.Kill(complete);
            return list.Count;
        }
    }
}
