// Stand-in for EZ Camera Shake: ShakeOnce logs the shake; the camera is not moved.
using UnityEngine;

namespace EZCameraShake
{
    public class CameraShakeInstance { }

    public class CameraShaker : MonoBehaviour
    {
        public CameraShakeInstance ShakeOnce(float magnitude, float roughness, float fadeInTime, float fadeOutTime)
        {
            Engine.Trace("[shake] magnitude=" + magnitude + " roughness=" + roughness + " in=" + fadeInTime + " out=" + fadeOutTime);
            return new CameraShakeInstance();
        }
    }
}
