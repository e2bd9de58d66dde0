/*
 * Empty MonoBehaviourX component; Start and Update do nothing.
 */
using UnityEngine;
using LuaInterface;

public class ManagerProfilerBehaviour : MonoBehaviourX
{
    void Start()
    {
    }

    void Update()
    {
    }
}
