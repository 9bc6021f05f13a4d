/*
 * On start, deactivates its own game object unless the standalone flag is set.
 */
using UnityEngine;
using Gardador.Toolkit.Utils;

public class PlatformDependent : MonoBehaviour
{
    public bool html5 = true;
    public bool standalone = true;
    void Start()
    {
        gameObject.SetActive(standalone);
    }
}
