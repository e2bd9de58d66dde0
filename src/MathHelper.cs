/*
 * Vector helpers: dot and cross wrappers, the angle of a 2D direction, near-zero tests, tolerance
 * comparisons, and packing of a 2D position into one 32-bit value. Pack and UnpackVector2 share
 * the offset, scale and bit-width constants. Changing any one of them changes the packed format on
 * both sides.
 */
using System;
using UnityEngine;

/// <summary>
/// 数学帮助扩展，主要ToString 和 GetHashCode
/// </summary>
public static  class MathHelper
{
    public const uint PACK_RATE = 50;//精确到1/PACK_RATE
    /// <summary>
    /// Float copy of PACK_RATE used in the packing math; keep the two equal.
    /// </summary>
    public const float PACK_RATE_FLOAT = 50.0f;
    public const float BASE_POS = 500.0f;//防止负坐标
    public const int PACK_BITSIZE = 16;

    public static float Dot(this Vector3 a, Vector3 b)
    {
        return Vector3.Dot(a, b);
    }

    public static Vector3 Cross(this Vector3 a, Vector3 b)
    {
        return Vector3.Cross(a, b);
    }


    //计算角度的反正切 [-180,180]
    public static float AtanDegreeAngle(this Vector2 vec)
    {
        float radian = Mathf.Atan2(vec.y, vec.x);
        // Multiplying by 360/(2π) turns radians into degrees. For example, (0,1) gives atan2 =
        // π/2, which becomes 90.
        return (360.0f/(Mathf.PI*2))*radian;
    }

    //计算得到两个向量的角度差值
    public static float DeltaAngle(Vector2 vec1,Vector2 vec2)
    {
       
        float angle1 = AtanDegreeAngle(vec1);
        float angle2 = AtanDegreeAngle(vec2);

        // Mathf.DeltaAngle takes the shortest way round, so the result lies in 0..180. For
        // example, 170 and -170 give 20.
        return Mathf.Abs(Mathf.DeltaAngle(angle1, angle2));
    }

    public static bool IsZero(this Vector2 vec)
    {
        // Compares squared length with 0.1, so any vector shorter than about 0.316 counts as zero.
        return vec.sqrMagnitude < 0.1f;
    }

    public static bool IsZero(this Vector3 vec)
    {
        return vec.sqrMagnitude < 0.1f;
    }

    /// <summary>
    /// 打包位置信息，以节省发送的字节数
    /// </summary>
    /// <returns></returns>
    public static UInt32 Pack(this Vector2 vec)
    {
        // The offset comes first, then the scale. For example, x = 10.3 gives floor(510.3*50) =
        // 25515. Only about -500 to 810.7 fits in 16 bits, so values outside that range do not
        // come back intact.
        UInt16 vx = (UInt16)Mathf.FloorToInt((vec.x + BASE_POS) * PACK_RATE_FLOAT);
        UInt16 vy = (UInt16)Mathf.FloorToInt((vec.y + BASE_POS) * PACK_RATE_FLOAT);
        // x sits in the high 16 bits and y in the low 16. For example, vx = 25515 and vy = 25000
        // give 25515*65536 + 25000.
        UInt32 packed = (uint)((vx) << PACK_BITSIZE | vy);
		return packed;
    }

    /// <summary>
    /// 将int解压缩为vector数据
    /// </summary>
    /// <param name="packed"></param>
    /// <returns></returns>
    public static Vector2 UnpackVector2(UInt32 packed)
    {
        Vector2 vec = Vector2.zero;
        // Reverses Pack with a step of 1/50 = 0.02. Because Pack floors, an x of 10.33 comes back
        // as 10.32.
        vec.x = (float)(packed >> PACK_BITSIZE) / PACK_RATE_FLOAT - BASE_POS;
        vec.y = (float)(packed & 0xFFFF) / PACK_RATE_FLOAT - BASE_POS;
        return vec;
    }

    /// <summary>
    /// 比Mathf.Approximately 稍微精确一点 
    /// </summary>
    /// <param name="a"></param>
    /// <param name="b"></param>
    /// <param name="threshold"></param>
    /// <returns></returns>
    public static bool FastApproximately(float a, float b, float threshold = float.Epsilon)
    {
        // With the default threshold of float.Epsilon, the check passes only for values that are
        // equal or nearly so.
        return Mathf.Abs(a - b) <= threshold;
    }
    /// <summary>
    /// 比Mathf.Approximately 稍微精确一点 
    /// </summary>
    /// <param name="a"></param>
    /// <param name="b"></param>
    /// <param name="threshold"></param>
    /// <returns></returns>
    public static bool FastApproximately(Vector2 a, Vector2 b, float threshold = float.Epsilon)
    {
        // Comparing squared lengths avoids a square root.
        return (a - b).sqrMagnitude <= threshold * threshold;
    }
    /// <summary>
    /// 比Mathf.Approximately 稍微精确一点 
    /// </summary>
    /// <param name="a"></param>
    /// <param name="b"></param>
    /// <param name="threshold"></param>
    /// <returns></returns>
    public static bool FastApproximately(Vector3 a, Vector3 b, float threshold = float.Epsilon)
	{
		return (a-b).sqrMagnitude <= threshold * threshold;
	}
    public static bool FastApproximately2(Vector3 a, Vector3 b, float threshold = float.Epsilon)
    {
        // A per-axis box test, not a distance test. For example, a difference of (1,1,1) with
        // threshold 1 passes here but fails FastApproximately, because its length is about 1.73.
        return Mathf.Abs(a.x - b.x) <= threshold && Mathf.Abs(a.y - b.y) <= threshold && Mathf.Abs(a.z - b.z) <= threshold;
    }
}
