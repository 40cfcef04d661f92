/*
 * Sets the application's target frame rate on Start to the inspector value, which defaults to 60.
 */
using UnityEngine;

public class TargetFPS : MonoBehaviour
{
    [SerializeField]
    private int fps = 60;
    private void Start()
    {
        Application.targetFrameRate = fps;
    }
}
