/*
 * Keeps one static instance per subclass: the first to wake registers and runs Construct, later
 * copies skip both, and destroying the registered instance runs Release and clears it.
 */
using UnityEngine;

/// <summary>
/// 单例基类：场景中的实例在Awake时登记，场景中没有时新建一个
/// </summary>
public abstract class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T>
{
    private static T _inst;

    public static T Inst
    {
        get
        {
            if (_inst == null)
            {
                // In Unity, AddComponent runs Awake immediately, which sets _inst before the
                // return.
                new GameObject(typeof(T).Name).AddComponent<T>();
            }

            return _inst;
        }
    }

    private void Awake()
    {
        if (_inst == null)
        {
            _inst = (T) this;
            Construct();
        }
    }

    private void OnDestroy()
    {
        if (_inst == this)
        {
            Release();
            _inst = null;
        }
    }

    protected abstract void Construct();

    protected abstract void Release();
}
