/*
 * Gives each T one lazily created instance through me. A second construction throws. Destroy calls
 * OnDestroy and then clears the instance, so the next access to me builds a new one.
 */
using UnityEngine;

public class Singleton<T>  where T : Singleton<T>, new()
{
    public Singleton()
    {
        if(m_me != null)
        {
            throw new System.Exception(typeof(T) + "constructed twice!");
        }
        m_me = (T)this;
    }
    private static T m_me;

    public static T me
    {
        get { if (m_me == null) m_me = new T(); return m_me; }
    }

    public static void Destroy()
    {
        if(m_me != null)
        {
            m_me.OnDestroy();
            m_me = null;
        }
    }

    protected virtual  void OnDestroy(){

    }


}
