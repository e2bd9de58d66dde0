using UnityEngine;

/// <summary>
/// MonoBehaviour with an Eventer scope. The scope is made on first use and bound to this object:
/// DestroyScope (or scope.ClearEvent) drops its listeners, and Eventer drops them by itself once
/// this object is destroyed.
/// </summary>
public class MonoBehaviourX : MonoBehaviour
{
    [System.NonSerialized]
    private Eventer.Scope _scope;

    public Eventer.Scope scope
    {
        get
        {
            if (_scope == null || !ReferenceEquals(_scope.owner, this))
            {
                _scope = new Eventer.Scope(this);
            }
            return _scope;
        }
        set
        {
            _scope = value;
        }
    }

    public void DestroyScope()
    {
        if (_scope != null && ReferenceEquals(_scope.owner, this))
        {
            _scope.ClearEvent();
        }
        _scope = null;
    }
}
