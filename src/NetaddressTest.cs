/*
 * Logs a byte-order round trip for a fixed test value: its bytes are reversed by hand and then
 * converted back with IPAddress.NetworkToHostOrder.
 */
using UnityEngine;
using System.Net;

public class NetaddressTest : MonoBehaviour
{
    private void swap(ref byte a, ref byte b)
    {
        byte temp = b;
        b = a;
        a = temp;
    }

    // Use this for initialization
    void Start()
    {
        uint input = 4259840000;  //测试数据
        byte[] bytes = System.BitConverter.GetBytes(input);      //将值转换为byte数组，为四个字节

        // Swapping the outer and inner byte pairs reverses all four bytes of the value.
        swap(ref bytes[0], ref bytes[3]);   //调用byte类值变换方法
        swap(ref bytes[1], ref bytes[2]);
        int netValue = System.BitConverter.ToInt32(bytes, 0);
        // On a little-endian host, NetworkToHostOrder reverses the bytes again, so hostValue
        // equals input; the uint cast restores values above int.MaxValue.
        uint hostValue = (uint)IPAddress.NetworkToHostOrder(netValue);     //整形值网络字节序转为主机字节序
        Debug.LogFormat("NetValue [{0}] Final Value [{1}]", netValue, hostValue);
    }

    // Update is called once per frame
    void Update()
    {

    }
}
