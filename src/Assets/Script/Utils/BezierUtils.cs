/*
 * Samples a quadratic Bezier curve at evenly spaced parameter steps, returning points from just
 * after the start through the end point.
 */
using UnityEngine;

namespace Assets.Script.Utils
{
    public static class  BezierUtils
    {
        /// <summary>
        /// Evaluates a quadratic curve: (1-t)²·p0 + 2(1-t)t·p1 + t²·p2.
        /// </summary>
        private static Vector3 CalculateQuadraticBezierPoint(float t, Vector3 p0, Vector3 p1, Vector3 p2)
        {
            float u = 1 - t;
            float tt = t * t;
            float uu = u * u;

            Vector3 p = uu * p0;
            p += 2 * u * t * p1;
            p += tt * p2;

            return  p;
        }

        public static Vector3[] GetBeizerList(Vector3 startPoint, Vector3 controlPoint, Vector3 endPoint, int segmentNum)
        {
            Vector3[]path=new Vector3[segmentNum];

            // The loop starts at 1, so startPoint itself is excluded and the last entry equals
            // endPoint; for example, segmentNum 4 gives t = 0.25, 0.5, 0.75, 1.
            for (int i = 1; i <= segmentNum; i++)
            {
                //每次n增加1/ segmentNum, t的范围 0~1
                float t = i / (float)segmentNum;
                Vector3 point = CalculateQuadraticBezierPoint(t, startPoint, controlPoint, endPoint);
                path[i - 1] = point;
            }

            return path;
        }   
    }
}
